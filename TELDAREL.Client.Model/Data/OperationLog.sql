create table if not exists OperationLog (
    ID integer primary key autoincrement,
    FileNo text,
    FileName text,
    Version text,
    Md5 text,
    Company text,
    CompanyName text,
    Operator text,
    OperatorName text,
    CreateTime text,
    DownloadTime text,
    CacheFilePath text,
    OpenTime text,
    UploadTime text,
    NewMd5 text,
    ErrorMessage text
);
