/*
 * Acts as an updater whose role depends on its folder and arguments. When run from bin, it either
 * cleans up, checks the server version, or copies itself and its zip library into a new .tmp
 * subfolder and starts that copy. The copy shows the update form and, once the form closes, starts
 * the bin executable again with /cleanup.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Configuration;
using System.Windows.Forms;
namespace Update
{public static class Update
{
public static void Main(string[] args)
{
string folder=Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);if(folder.EndsWith(Path.DirectorySeparatorChar+"bin"))
{if(args.Length>=1&&args[0]=="/cleanup")
{Thread.Sleep(1000);
Update.DeleteTemporaryFiles(folder);if(args.Length>=2&&args[1]=="/runserver")
{Process.Start(Path.Combine(folder,"sssvr.exe"));
}
return;
}
if(args.Length>=1&&args[0]=="/check")
{
Update.DeleteTemporaryFiles(folder);Update.CheckVersion(folder);
return;
}
Update.DeleteTemporaryFiles(folder);string temporaryFolder=Path.Combine(folder,Path.ChangeExtension(Path.GetRandomFileName(),".tmp"));Directory.CreateDirectory(temporaryFolder);File.Copy(Path.Combine(folder,"ssupdate.exe"),Path.Combine(temporaryFolder,"ssupdate.exe"));
if(File.Exists(Path.Combine(folder,"ssupdate.exe.config")))
{File.Copy(Path.Combine(folder,"ssupdate.exe.config"),Path.Combine(temporaryFolder,"ssupdate.exe.config"));
}
// A single argument is passed on to the copy, which hands it on after /cleanup, so /runserver ends
// with sssvr.exe being started.
File.Copy(Path.Combine(folder,"DotNetZip.dll"),Path.Combine(temporaryFolder,"DotNetZip.dll"));Process.Start(Path.Combine(temporaryFolder,"ssupdate.exe"),(args.Length==1?args[0]:""));
return;
}
{
Application.EnableVisualStyles();Application.SetCompatibleTextRenderingDefault(false);Application.Run(new UpdateForm());
Process.Start(Path.Combine(Path.GetDirectoryName(folder),"ssupdate.exe"),"/cleanup"+(args.Length==1?" "+args[0]:""));
}
}
public static void CheckVersion(string folder)
{
// Only one read of at most 256 bytes is taken as the server version.
System.Net.WebRequest request=System.Net.WebRequest.Create("http://"+GetHost()+"/version.sys");System.Net.WebResponse response=request.GetResponse();System.IO.Stream stream=response.GetResponseStream();byte[]buffer=new byte[256];
int count=stream.Read(buffer,0,buffer.Length);
string serverVersion=System.Text.Encoding.ASCII.GetString(buffer,0,count).Trim();response.Close();DateTime newest=DateTime.MinValue;foreach(string file in Directory.GetFiles(folder))
{if(Path.GetFileNameWithoutExtension(file)=="Custom")continue;
if(Path.GetExtension(file)==".config")continue;if(file.Contains(".vshost."))continue;
if(File.GetLastWriteTimeUtc(file)>newest)
{newest=File.GetLastWriteTimeUtc(file);
}
}
// The zero-padded year.month.day text sorts in date order, so a smaller string means the local
// files are older than the server version, and an empty update marker is written.
if(newest.ToString("yyyy.MM.dd").CompareTo(serverVersion)<0)
{File.Create(Path.Combine(folder,"update")).Close();}
}
public static void DeleteTemporaryFiles(string folder)
{foreach(string temporaryFolder in Directory.GetDirectories(folder,"*.tmp"))
{File.Delete(Path.Combine(temporaryFolder,"ssupdate.exe"));
if(File.Exists(Path.Combine(temporaryFolder,"ssupdate.exe.config")))
{File.Delete(Path.Combine(temporaryFolder,"ssupdate.exe.config"));
}
// Directory.Delete is not recursive, so it throws if a .tmp folder holds anything besides these
// three files.
File.Delete(Path.Combine(temporaryFolder,"DotNetZip.dll"));Directory.Delete(temporaryFolder);}
if(File.Exists(Path.Combine(folder,"update")))
{File.Delete(Path.Combine(folder,"update"));
}
}
public static string GetHost()
{string host=ConfigurationManager.AppSettings["Host"];
if(String.IsNullOrWhiteSpace(host))host="test.bralatix.example";
return host;
}
}
}
