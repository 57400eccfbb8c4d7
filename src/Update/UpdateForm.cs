/*
 * Shows a small progress dialog while a thread-pool worker downloads a zip package, extracts it
 * two folders above the running executable, and keeps the existing web.config app settings. The
 * worker reports to the UI thread through Invoke. A static volatile flag set by the button lets
 * the worker stop between chunks and between entries.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
namespace Update
{public delegate void SetText(string text);
public delegate void SetValue(object value);
public partial class UpdateForm : Form
{public UpdateForm()
{InitializeComponent();
}
private static volatile bool Cancelled=false;
private static void DownloadAndInstall(object state)
{while(true)
{System.Net.WebResponse response=null;
try
{SetStatus(state,"Downloading from "+global::Update.Update.GetHost()+"...","Cancel");System.Net.WebRequest request=System.Net.WebRequest.Create("http://"+global::Update.Update.GetHost()+"/bralatix.zip");response=request.GetResponse();
if(Cancelled)return;
// Progress starts at 5 and assumes a package of about 4.5 MiB, so after 1 MiB it reads 5 + 22 =
// 27.
int progress=5;SetProgress(state,progress);System.IO.Stream stream=response.GetResponseStream();byte[]buffer=new byte[64*1024];int count=0;
int length=0;
byte[]content=new byte[1024*1024];
while((count=stream.Read(buffer,0,buffer.Length))!=0)
{length+=count;if(content.Length<length)
{Array.Resize(ref content,content.Length*2);
}
Array.Copy(buffer,0,content,length-count,count);
progress=5+(int)(length/(4.5*1024*1024)*100);
SetProgress(state,progress);
if(Cancelled)return;
}
response.Close();SetProgress(state,100);

// From bin\x.tmp this climbs to the folder that contains bin.
string folder=Directory.GetParent(Directory.GetParent(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)).FullName).FullName;
Ionic.Zip.ZipFile zipFile=Ionic.Zip.ZipFile.Read(new MemoryStream(content,0,length));
foreach(Ionic.Zip.ZipEntry entry in zipFile.Entries)
{SetStatus(state,"Updating "+entry.FileName,"Cancel");if(entry.FileName=="web.config"&&File.Exists(Path.Combine(folder,"web.config"))&&!File.Exists(Path.Combine(folder,"web.config.old")))
{File.Move(Path.Combine(folder,"web.config"),Path.Combine(folder,"web.config.old"));}entry.Extract(folder,Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
// After extraction the old appSettings contents replace the new ones and the .old file is removed;
// this check runs after every entry.
if(File.Exists(Path.Combine(folder,"web.config"))&&File.Exists(Path.Combine(folder,"web.config.old")))
{var target=new System.Xml.XmlDocument();target.XmlResolver=null;target.Load(Path.Combine(folder,"web.config"));var source=new System.Xml.XmlDocument();source.XmlResolver=null;source.Load(Path.Combine(folder,"web.config.old"));var targetNode=target.SelectSingleNode("/configuration/appSettings");var sourceNode=source.SelectSingleNode("/configuration/appSettings");targetNode.InnerXml=sourceNode.InnerXml;target.Save(Path.Combine(folder,"web.config"));File.Delete(Path.Combine(folder,"web.config.old"));}
if(Cancelled)return;
}

}
catch(Exception exception)
{if(Cancelled)return;
// Retry restarts the whole download from the top of the loop, and Cancel exits the application.
if(MessageBox.Show(exception.Message+(!exception.Message.EndsWith(".")?".":""),"Update Failed",MessageBoxButtons.RetryCancel,MessageBoxIcon.Error,MessageBoxDefaultButton.Button1)==DialogResult.Retry)
{continue;
}
Application.Exit();return;
}
finally
{if(response!=null)response.Close();
}
break;
}
SetStatus(state,"Update successful.","OK");
}
private static void SetProgress(object state,int progress)
{((UpdateForm)state).Invoke(new SetValue(((UpdateForm)state).ProgressBar_SetValue),progress);
}
private static void SetStatus(object state,string label,string button)
{((UpdateForm)state).Invoke(new SetText(((UpdateForm)state).StatusLabel_SetText),label);((UpdateForm)state).Invoke(new SetText(((UpdateForm)state).Button_SetText),button);
}
private void UpdateForm_Load(object sender,EventArgs e)
{ThreadPool.QueueUserWorkItem(DownloadAndInstall,this);
}
private void Button_Click(object sender,EventArgs e)
{Cancelled=true;Application.Exit();
}
private void Button_SetText(string text)
{Button.Text=text;
}
private void ProgressBar_SetValue(object value)
{ProgressBar.Value=Math.Min((int)value,ProgressBar.Maximum);
}
private void StatusLabel_SetText(string text)
{StatusLabel.Text=text;
}
}
}
