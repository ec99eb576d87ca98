#!/bin/sh
# Stand-in for a document and its local editor: once the desktop (here, the run) has given it the
# execute bit, opening it runs it; it "edits" the document by appending a line, then exits.
sleep 2
echo "# edited $(date +%s%N)" >> "$0"
