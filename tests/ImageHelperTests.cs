using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Ixleren.App.Utility;
using Xunit;

/// <summary>
/// ImageHelper on bitmaps drawn here: blue, with a red column at x 50 to 59.
/// </summary>
public class ImageHelperTests
{
    readonly string directory = TestSupport.NewDirectory();

    static readonly int Red = Color.Red.ToArgb(), Blue = Color.Blue.ToArgb(), White = Color.White.ToArgb();

    static Bitmap Picture(int width, int height)
    {
        var bitmap = new Bitmap(width, height);
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            g.Clear(Color.Blue);
            g.FillRectangle(Brushes.Red, 50, 0, 10, height);
        }
        return bitmap;
    }

    string File(Bitmap bitmap, string name)
    {
        string path = Path.Combine(directory, name);
        bitmap.Save(path);
        return path;
    }

    string Target(string name) => Path.Combine(directory, name);

    static int Pixel(string file, int x, int y)
    {
        using (var bitmap = new Bitmap(file))
        {
            return bitmap.GetPixel(x, y).ToArgb();
        }
    }

    static Size SizeOf(string file)
    {
        using (Image image = Image.FromFile(file))
        {
            return image.Size;
        }
    }

    [Fact]
    public void FilesAreSquaredCutAndThumbnailed()
    {
        string source = File(Picture(300, 200), "source.png");

        ImageHelper.ToSquare(source, Target("square.png"));
        Assert.Equal(new Size(300, 300), SizeOf(Target("square.png")));
        Assert.Equal(White, Pixel(Target("square.png"), 0, 0));
        Assert.Equal(Red, Pixel(Target("square.png"), 55, 150));

        ImageHelper.CutSquare(source, Target("cut.png"));
        Assert.Equal(new Size(200, 200), SizeOf(Target("cut.png")));
        Assert.Equal(Red, Pixel(Target("cut.png"), 5, 100));

        ImageHelper.GreateMiniImage(File(Picture(400, 800), "tall.png"), Target("mini.png"), 200, 100);
        Assert.Equal(new Size(50, 100), SizeOf(Target("mini.png")));
        ImageHelper.GreateMiniImage(File(Picture(400, 800), "tall.png"), Target("mini.png"), 100, 300);
        Assert.Equal(new Size(100, 200), SizeOf(Target("mini.png")));
        ImageHelper.GreateMiniImage(File(Picture(800, 400), "wide.png"), Target("mini.png"), 300, 200);
        Assert.Equal(new Size(300, 150), SizeOf(Target("mini.png")));
        ImageHelper.CreateSquareMiniImage(source, Target("squaremini.png"), 60);
        Assert.Equal(new Size(60, 60), SizeOf(Target("squaremini.png")));
        ImageHelper.CutSquareMiniImage(source, Target("cutmini.png"), 50);
        Assert.Equal(new Size(50, 50), SizeOf(Target("cutmini.png")));

        ImageHelper.CutImage(source, Target("window.png"), 45, 0, 20, 10);
        ImageHelper.CropImage(source, Target("crop.png"), 45, 0, 20, 10);
        foreach (string window in new[] { Target("window.png"), Target("crop.png") })
        {
            Assert.Equal(new Size(20, 10), SizeOf(window));
            Assert.Equal(Blue, Pixel(window, 2, 5));
            Assert.Equal(Red, Pixel(window, 7, 5));
        }
        ImageHelper.CropImage(File(Picture(300, 200), "source.jpg"), Target("crop.jpg"), 45, 0, 20, 10);
        using (Image crop = Image.FromFile(Target("crop.jpg")))
        {
            Assert.Equal(ImageFormat.Jpeg, crop.RawFormat);
        }

        ImageHelper.MergeImage(new List<string> { source, Target("cut.png") }, Target("merged.png"));
        Assert.Equal(new Size(300, 400), SizeOf(Target("merged.png")));
    }

    [Fact]
    public void BitmapsAreRotatedScaledGrayedBinarizedAndMirrored()
    {
        Assert.Equal(new Rectangle(0, 0, 10, 30), ImageHelper.GetRotateRectangle(30, 10, 90));
        Assert.Equal(new Size(10, 30), ImageHelper.Rotate(new Bitmap(30, 10), -450).Size);
        Assert.Equal(new Size(15, 5), ImageHelper.Scale(new Bitmap(30, 10), 0.5).Size);

        var colours = new Bitmap(3, 1);
        colours.SetPixel(0, 0, Color.Red);
        colours.SetPixel(1, 0, Color.Lime);
        colours.SetPixel(2, 0, Color.White);
        Bitmap mirrored = ImageHelper.ReverseHorizontal(colours);
        Assert.Equal(new[] { White, Color.Lime.ToArgb(), Red }, new[] { 0, 1, 2 }.Select(x => mirrored.GetPixel(x, 0).ToArgb()));
        var column = new Bitmap(1, 3);
        column.SetPixel(0, 0, Color.Red);
        column.SetPixel(0, 1, Color.Lime);
        Assert.Equal(Color.Lime.ToArgb(), ImageHelper.ReverseVertical(column).GetPixel(0, 1).ToArgb());
        Assert.Equal(Red, ImageHelper.ReverseVertical(column).GetPixel(0, 2).ToArgb());

        Bitmap gray = ImageHelper.GrayProcess((Bitmap)colours.Clone());
        Assert.Equal(Color.FromArgb(76, 76, 76).ToArgb(), gray.GetPixel(0, 0).ToArgb());
        Bitmap binary = ImageHelper.Binarize(colours, 100);
        Assert.Equal(new[] { Color.Black.ToArgb(), White, White }, new[] { 0, 1, 2 }.Select(x => binary.GetPixel(x, 0).ToArgb()));
    }

    [Fact]
    public void EdgesBackgroundsAndMergedBitmaps()
    {
        var shape = new Bitmap(10, 10);
        using (Graphics g = Graphics.FromImage(shape))
        {
            g.FillRectangle(Brushes.Blue, 3, 3, 4, 4);
        }
        Bitmap edged = ImageHelper.AddEdge(shape, Color.Red, 1);
        Assert.Equal(Red, edged.GetPixel(2, 4).ToArgb());
        Assert.Equal(Red, edged.GetPixel(7, 7).ToArgb());
        Assert.Equal(Blue, edged.GetPixel(4, 4).ToArgb());
        Assert.Equal(0, edged.GetPixel(0, 0).A);

        Bitmap cleared = ImageHelper.ClearBackground(shape, Color.Blue);
        Assert.Equal(0, cleared.GetPixel(4, 4).A);

        Image side = ImageHelper.MergeImage(new List<Image> { Picture(300, 200), new Bitmap(20, 250) }, false);
        Assert.Equal(new Size(320, 250), side.Size);
        Assert.Equal(Red, ((Bitmap)side).GetPixel(55, 10).ToArgb());
        Assert.Equal(0, ((Bitmap)side).GetPixel(10, 220).A);
    }
}
