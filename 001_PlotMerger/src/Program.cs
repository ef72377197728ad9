/*
 * Merges a list of PDF files into a single PDF and then opens it, driven by a job file that
 * another program writes under APPDATA. Main reads the output path, an entry count and one source
 * path plus title per entry from that file. MergePdfFiles copies every page in order and adds one
 * bookmark per page. Main then opens the result and overwrites the job file with a completion
 * marker. A startup registry check can stop all of this before the job file is read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using iTextSharp.text.pdf;
using System.IO;
using iTextSharp.text;
using System.Diagnostics;
using System.util;

namespace Plot_Merger
{
    internal static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // If this check fails, Main returns before reading the job file, so the completion
            // marker is never written.
            if (!GetDotNetVersion("3.5"))
            {
                System.Windows.Forms.MessageBox.Show("程序该功能需要 .NET Framework 3.5 或以上版本支持。\n\n请先安装 .NET Framework 3.5 或以上版本 ！", "提示");
                return;
            }

            string filepath = Environment.GetEnvironmentVariable("APPDATA") + "\\MSteel\\plot2.tm";
            // Sharing ReadWrite lets the program that wrote the job file keep its own handle open
            // while it is read here.
            FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            StreamReader sr = new StreamReader(fs, Encoding.GetEncoding("gb2312"));

            string outputpath = sr.ReadLine();
            // Each entry takes two lines, a PDF path then its title, so a count of 2 means four
            // more lines.
            int count = int.Parse(sr.ReadLine());
            string[] pdfs = new string[count];
            string[] names = new string[count];
            for (int i = 0; i < count; i++)
            {
                pdfs[i] = sr.ReadLine();
                names[i] = sr.ReadLine();
            }

            sr.Close();
            fs.Close();

            MergePdfFiles(pdfs, names, outputpath);

            // Runs only after the merge has closed the output file, so the viewer sees a complete
            // PDF. A job with no entries has no output to open.
            if (count > 0)
            {
                // On Unix the path is quoted and passed to xdg-open; elsewhere Process.Start opens
                // the file with the shell's association for PDFs.
                if (Environment.OSVersion.Platform == PlatformID.Unix) Process.Start("xdg-open", "\"" + outputpath + "\""); else Process.Start(outputpath);
            }

            //告诉主程序转换结束了
            FileStream fs2 = new FileStream(filepath, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite);
            // Truncate empties the job list, so the file afterwards holds only the marker written
            // below.
            StreamWriter sw2 = new StreamWriter(fs2);

            sw2.Write("1 ");
            sw2.Flush();
            sw2.Close();
            fs2.Close();
        }

        private static void MergePdfFiles(String[] sourcePdfs, String[] names, String outputPdf)
        {
            PdfReader reader = null;
            // This placeholder is replaced once the first file is read, because the output page
            // size depends on that file.
            Document document = new Document(); 
            PdfImportedPage page = null;
            PdfCopy pdfCopy = null;

            int pageNumber = 0;
            

            List<INullValueDictionary<string, object>> toc = new List<INullValueDictionary<string, object>>();


            for (int i = 0; i <= sourcePdfs.GetUpperBound(0); i++)
            {
                reader = new PdfReader(sourcePdfs[i]);
                // Named destinations in the source are turned into explicit ones so that links
                // still work after the pages are copied.
                reader.ConsolidateNamedDestinations();

                int numberOfPages = reader.NumberOfPages;

                if (i == 0)
                {
                    //页面大小取第一个文件的第一页
                    document = new Document(reader.GetPageSizeWithRotation(1));

                    pdfCopy = new PdfCopy(document, new FileStream(outputPdf, FileMode.Create));
                    document.Open();
                }

                for (int p = 1; p <= numberOfPages; p++)
                {
                    page = pdfCopy.GetImportedPage(reader, p);
                    pdfCopy.AddPage(page);
                    // pageNumber counts across all files, so bookmarks point to positions in the
                    // merged output.
                    pageNumber += 1;
                    //建目录
                    var dictionary = new NullValueDictionary<string, object>
                    {
                    { "Action", "GoTo" }, 
                    { "Title", names[i] }, 
                    { "Page", pageNumber + " Fit" }
                    //左边的数字是页数，Fit为整页显示
                    };
                    toc.Add(dictionary);
                    
                }

                reader.Close();
            }

            // Outlines are set after every page is added, since the bookmark page numbers must
            // already exist. An empty list leaves pdfCopy null and no output file is created.
            if (pdfCopy == null) return;
            pdfCopy.Outlines = toc;

            //打开pdf时显示书签列表
            pdfCopy.ViewerPreferences = PdfWriter.PageModeUseOutlines;
            // Closing the document finishes the copy and writes the output to disk.
            document.Close();
        }

        private static bool GetDotNetVersion(string version)
        {
            string maxVersion = "0";

            // Every subkey whose name starts with "v" is read. Its own Version value is used if
            // set; otherwise its subkeys' Version values are scanned instead.
            using (Microsoft.Win32.RegistryKey ndpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    if (versionKeyName.StartsWith("v"))
                    {
                        Microsoft.Win32.RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);

                        string name = (string)versionKey.GetValue("Version", "");

                        // The comparison is on strings, not numbers. For example, "3.5.30729"
                        // sorts after "3.0", so it becomes the new maximum.
                        if (string.Compare(name, maxVersion) > 0)
                            maxVersion = name;

                        if (name != "")
                            continue;

                        foreach (string subKeyName in versionKey.GetSubKeyNames())
                        {
                            name = (string)versionKey.OpenSubKey(subKeyName).GetValue("Version", "");
                            if (string.Compare(name, maxVersion) > 0)
                                maxVersion = name;
                                                        
                        }
                    }
                }
            }
            
            //判断是否在此版本之上
            if (string.Compare(maxVersion, version) <= 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

    }
}
