/*
 * Runs each merger program through the stubs/msteel launcher and checks the PDF and job file it
 * leaves behind. A job is passed as separate arguments: the output path, a drawing count, then a
 * path and a title for each drawing. Each test gets a fresh temporary directory that serves as
 * APPDATA and holds the generated PDFs, and Dispose deletes it. Merge runs a two-drawing job,
 * checks that every output page has exactly one bookmark, and returns each bookmark's title with
 * its target page's width.
 */
using System.Diagnostics;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

// Each test starts a merger as the README does, through stubs/msteel, with its own APPDATA.
public class MergerTests : IDisposable
{
    /// <summary>
    /// Four directories up from the test binaries, which is where the stubs folder is looked for.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    readonly string dir = Directory.CreateTempSubdirectory("plotmerger").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    // A drawing whose page p (from 1) is 100 * drawing + p points wide, so each output page tells where it came from.
    string Drawing(int drawing, int pages)
    {
        var document = new PdfDocument();
        for (int p = 1; p <= pages; p++)
            document.AddPage().Width = PdfSharp.Drawing.XUnit.FromPoint(100 * drawing + p);
        string path = Path.Combine(dir, drawing + ".pdf");
        document.Save(path);
        return path;
    }

    int Run(string program, params string[] job)
    {
        var start = new ProcessStartInfo(Path.Combine(Root, "stubs", "msteel")) { RedirectStandardOutput = true };
        start.ArgumentList.Add(program);
        foreach (string line in job) start.ArgumentList.Add(line);
        start.Environment["APPDATA"] = dir;
        using var process = Process.Start(start)!;
        // Draining standard output before WaitForExit keeps the child from blocking on a full
        // pipe.
        process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return process.ExitCode;
    }

    /// <summary>
    /// Program 001 leaves its job in plot2.tm, and any other program leaves it in plot3.tm.
    /// </summary>
    string JobFile(string program) => File.ReadAllText(Path.Combine(dir, "MSteel", program == "001" ? "plot2.tm" : "plot3.tm"));

    (string Title, int Width)[] Merge(string program)
    {
        string output = Path.Combine(dir, "out.pdf");
        // Drawing 1 has 2 pages and drawing 2 has 3, so 001 should yield 5 pages and 002 should
        // yield 2.
        Assert.Equal(0, Run(program, output, "2", Drawing(1, 2), "图纸一", Drawing(2, 3), "图纸二"));
        Assert.Equal("1 ", JobFile(program));
        using var merged = PdfReader.Open(output, PdfDocumentOpenMode.Import);
        if (program == "001") Assert.Equal(PdfPageMode.UseOutlines, merged.PageMode);
        Assert.Equal(merged.PageCount, merged.Outlines.Count);
        // The width identifies where each page came from: 202 means page 2 of drawing 2.
        return merged.Outlines.Select(o => (o.Title, (int)o.DestinationPage!.Width.Point)).ToArray();
    }

    [Fact]
    public void Merger001TakesEveryPageWithABookmarkEach() =>
        Assert.Equal(new[] { ("图纸一", 101), ("图纸一", 102), ("图纸二", 201), ("图纸二", 202), ("图纸二", 203) }, Merge("001"));

    [Fact]
    public void Merger002TakesEachDrawingsFirstPage() =>
        Assert.Equal(new[] { ("图纸一", 101), ("图纸二", 201) }, Merge("002"));

    [Theory]
    [InlineData("001")]
    [InlineData("002")]
    public void ACountThatIsNotANumberMergesNothing(string program)
    {
        string output = Path.Combine(dir, "out.pdf");
        Assert.NotEqual(0, Run(program, output, "two", Drawing(1, 1), "a"));
        Assert.False(File.Exists(output));
        // When the count is not a number, the job file keeps every job line followed by a newline.
        Assert.Equal(output + "\ntwo\n" + Path.Combine(dir, "1.pdf") + "\na\n", JobFile(program));
    }

    [Theory]
    [InlineData("001")]
    [InlineData("002")]
    public void ACountOfZeroMakesNoOutputButSignalsTheHost(string program)
    {
        string output = Path.Combine(dir, "out.pdf");
        Assert.Equal(0, Run(program, output, "0"));
        Assert.False(File.Exists(output));
        // A count of zero still exits with 0 and writes "1 ", as a successful merge does.
        Assert.Equal("1 ", JobFile(program));
    }
}
