using System;
using System.IO;
using System.Windows.Forms;
using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Drawing;
using System.Text;

namespace Plot_Merger
{
  static class Program
  {
   /// <summary>
   /// Windows Forms dialogs need a single-threaded apartment.
   /// </summary>
   [STAThread]//Marks the entry point of an application.
    static void Main(string[] args)
    {

    //检查 .net 版本
     if (!GetDotNetVersion("3.5"))
    {
 MessageBox.Show("程序该功能需要 .NET Framework 3.5 或以上版本支持。\n\n请先安装 .NET Framework 3.5 或以上版本 ！", "提示");
        return;
		}




		// The job file holds the output path, a page count, then a drawing path and a bookmark
		// label line for each drawing, read in GB2312.
		string filepath=Environment.GetEnvironmentVariable("APPDATA")+@"\MSteel\plot3.tm";
		FileStream stream = new FileStream(filepath, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite);//打开文件
		StreamReader streamreader=new StreamReader(stream,Encoding.GetEncoding("gb2312"));
		string path = streamreader.ReadLine();
 		// Throws if the count line is missing or not an integer; a count of zero gives no output
 		// and opens nothing.
 		int filenum = int.Parse(streamreader.ReadLine());
	
		string[] filename = new string[filenum];
		string[] names=new string[filenum];
      //获得打印 图纸 及 标注
		for (int j=0;j<filenum;j++)
		{
		    filename[j]= streamreader.ReadLine();
		    names[j]= streamreader.ReadLine();
		}
		streamreader.Close();
		stream.Close();
		
	
	 	// Only the first page of each drawing is taken, and bookmarks follow the list order.
	 	MergePdfFiles(filename,names,path);//合并文件
		if (filenum > 0)
		{
		    if (Environment.OSVersion.Platform == PlatformID.Unix) System.Diagnostics.Process.Start("xdg-open", "\"" + path + "\""); else System.Diagnostics.Process.Start(path);//打开合并后的文件
		}

		//为下一次开启本程序 做准备  tm3文件内容改为 1
		FileStream  stream1=new FileStream(filepath,System.IO.FileMode.Truncate,FileAccess.Write,FileShare.ReadWrite);
		StreamWriter streamwriter1=new StreamWriter(stream1);
		streamwriter1.Write("1 ");
		streamwriter1.Flush();
		streamwriter1.Close();
		stream1.Close();


    }
	
	
   

    /// <summary>
    /// 合并
    /// </summary>
    /// <param name="sourcePdfs"></param>
    /// <param name="names"></param>
    /// <param name="outputPdf"></param>

    private static void MergePdfFiles(string[] sourcePdfs, string[] names, string outputPdf)
    {

    // Open the output document
    PdfDocument outputDocument = new PdfDocument();

    // Iterate files
    for (int idx = 0; idx <= sourcePdfs.GetUpperBound(0); idx++)
    {
      // Open the document to import pages from it.
      PdfDocument inputDocument = PdfReader.Open(sourcePdfs[idx], PdfDocumentOpenMode.Import);

      // Get the first page
      PdfPage firstPage = inputDocument.Pages[0];

      // Add the first page to the output document.
      PdfPage addedPage = outputDocument.AddPage(firstPage);

      // Add bookmark to the outline
      outputDocument.Outlines.Add(names[idx], addedPage, true, PdfOutlineStyle.Regular, XColors.Black);
      // Each source is closed after its page is copied, so only one input is open at a time.
      inputDocument.Close();

    }
    // Save the document, unless it has no pages, which cannot be saved
    if (outputDocument.PageCount > 0) outputDocument.Save(outputPdf);
    outputDocument.Close();
    }

    private static bool GetDotNetVersion(string version)
    {
      string max_version = "0";

      //检索注册表
      using (var ndpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\"))
      {
        foreach (string versionKeyName in ndpKey.GetSubKeyNames())
        {
          if (versionKeyName.StartsWith("v"))
          {
            var versionKey = ndpKey.OpenSubKey(versionKeyName);
            var name = (string)versionKey.GetValue("Version", "");
            if (string.Compare(name, max_version) > 0)
              max_version = name;
            // Keys that carry their own Version are taken as is; only keys without one are
            // searched one level down, such as the Client and Full profiles.
            if (name != "")
            {
              continue;
            }
            foreach (string subKeyName in versionKey.GetSubKeyNames())
            {
              var Key = versionKey.OpenSubKey(subKeyName);
              name = (string)Key.GetValue("Version", "");
              if (string.Compare(name, max_version) > 0)
                max_version = name;
            }
          }
        }

        // Versions are compared as strings, ordinal by culture rules, not numerically; "4.0.30319"
        // beats "3.5" but "10.0" would sort below "3.5". Equal to the requested version returns
        // false.
        if (string.Compare(max_version, version) > 0) return true;
        else return false;

      }


    }


  }
}
