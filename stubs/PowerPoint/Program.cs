// Stand-in: PowerPoint, as far as the add-in sees it. It loads the add-in as PowerPoint does,
// from the folder that the add-in's registry key (Manifest) names or from /bririria_path=, and
// takes typed commands on its standard input (type "help"). Commands run on its main thread,
// which also pumps the windows and dialogs that the add-in opens.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Microsoft.Win32;

namespace PowerPointHost
{
    public static class Program
    {
        private const string AddinKey = @"Software\Microsoft\Office\PowerPoint\Addins\BririRia Presenter";
        private const string Help = "commands: open [--protected] <file.pptx> | new | slides | select <n> | ribbon | click <id> | show | next | prev | end | save | close | dialog | set <field> <text> | press <button> | quit";

        [STAThread]
        public static int Main(string[] args)
        {
            var app = new HostApplication();
            AddInBase addIn = null;
            HostRibbon ribbon = null;
            string folder = FindInstallFolder(args);
            string dll = folder == null ? null : Path.Combine(folder, "JalvoRio.PowerPointAddIn.dll");
            if (dll != null && File.Exists(dll))
            {
                // Loads a fixed DLL name and takes its first concrete AddInBase type. PowerPoint
                // instead follows the VSTO deployment manifest that the Manifest value points to.
                var type = System.Reflection.Assembly.LoadFrom(dll).GetTypes().First(t => typeof(AddInBase).IsAssignableFrom(t) && !t.IsAbstract);
                addIn = (AddInBase)Activator.CreateInstance(type);
                addIn.Start(app);
                var extensibility = (IRibbonExtensibility)addIn.RequestService(typeof(IRibbonExtensibility).GUID);
                if (extensibility != null)
                {
                    ribbon = new HostRibbon(extensibility, extensibility.GetCustomUI("Microsoft.PowerPoint.Presentation"));
                }
                Console.WriteLine("Loaded the add-in from " + folder);
            }
            else
            {
                Console.WriteLine("No add-in found; running without add-ins");
            }

            // Commands go through the window messages, which dialogs keep pumping; calls from other
            // threads go through the application's queue.
            var commands = new Control();
            commands.CreateControl();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    string[] words = line.Trim().Split(new[] { ' ' }, 2);
                    string arg = words.Length > 1 ? words[1].Trim() : "";
                    commands.BeginInvoke((MethodInvoker)(() =>
                    {
                        try
                        {
                            Run(app, ribbon, words[0], arg);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                        }
                    }));
                }
                commands.BeginInvoke((MethodInvoker)Application.ExitThread);
            }) { IsBackground = true }.Start();

            using (var pump = new System.Windows.Forms.Timer { Interval = 20 })
            {
                pump.Tick += (sender, e) => app.RunPending();
                pump.Start();
                Application.Run();
            }

            foreach (var pres in app.Open.ToList())
            {
                pres.Close();
            }
            addIn?.Stop();
            return 0;
        }

        private static System.Collections.Generic.IEnumerable<Control> controls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(controls(c)));

        /// <summary>The control of the newest dialog whose name or text is that.</summary>
        private static Control control(string nameOrText)
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault() ?? throw new InvalidOperationException("No dialog is open");
            return controls(form).FirstOrDefault(c => c.Name == nameOrText || c.Text.Replace("&", "") == nameOrText)
                ?? throw new InvalidOperationException("No " + nameOrText + " in " + form.Text);
        }

        public static string FindInstallFolder(string[] args)
        {
            string flag = args.FirstOrDefault(a => a.StartsWith("/bririria_path="));
            if (flag != null)
            {
                return flag.Substring("/bririria_path=".Length);
            }
            foreach (var hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
            {
                using (var key = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64).OpenSubKey(AddinKey))
                {
                    // Only Manifest is read here. PowerPoint also reads LoadBehavior and loads the
                    // add-in at startup only when that value says so.
                    string manifest = key?.GetValue("Manifest") as string;
                    if (manifest != null)
                    {
                        string path = manifest.Split('|')[0].Replace("file://", "").Replace('\\', '/');
                        return Path.GetDirectoryName(path);
                    }
                }
            }
            return null;
        }

        public static void Run(HostApplication app, HostRibbon ribbon, string command, string arg)
        {
            var pres = app.Active;
            switch (command)
            {
                case "":
                    break;
                case "open":
                    bool isProtected = arg.StartsWith("--protected");
                    var opened = PptxFile.Read(app, isProtected ? arg.Substring("--protected".Length).Trim() : arg);
                    opened.Protected = isProtected;
                    app.Opened(opened, false);
                    Console.WriteLine("Opened {0}: {1} slides{2}{3}{4}", opened.Name, opened.SlideList.Count,
                        isProtected ? ", protected view" : "", opened.Final ? ", final" : "", opened.IsReadOnly ? ", read-only" : "");
                    break;
                case "new":
                    var created = new HostPresentation(app, Path.GetFullPath("Presentation" + (app.Open.Count + 1) + ".pptx"));
                    app.Opened(created, true);
                    Console.WriteLine("New presentation " + created.Name);
                    break;
                case "slides":
                    Console.WriteLine("{0}: {1} x {2} points", pres.Name, pres.SlideWidth, pres.SlideHeight);
                    foreach (var slide in pres.SlideList)
                    {
                        Console.WriteLine("{0}. {1}{2}", slide.SlideIndex, slide.Title, slide == pres.Selected ? "  (selected)" : "");
                        Console.WriteLine("   notes: " + slide.Notes.Replace("\r", " / "));
                        foreach (var tag in slide.TagList.List)
                        {
                            Console.WriteLine("   tag {0}={1}", tag.Key, tag.Value);
                        }
                        foreach (var shape in slide.ShapeList.List.Where(s => s.Image != null))
                        {
                            using (var image = System.Drawing.Image.FromStream(new MemoryStream(shape.Image)))
                            {
                                Console.WriteLine("   picture {0} at ({1}, {2}) size {3} x {4}, {5} x {6} pixels{7}", shape.Name, shape.Left, shape.Top, shape.Width, shape.Height,
                                    image.Width, image.Height, string.Concat(shape.TagList.List.Select(t => " " + t.Key + "=" + t.Value)));
                            }
                        }
                    }
                    break;
                case "select":
                    app.Select(pres.SlideList[int.Parse(arg) - 1]);
                    break;
                case "ribbon":
                    foreach (string control in ribbon?.List() ?? Enumerable.Empty<string>())
                    {
                        Console.WriteLine(control);
                    }
                    break;
                case "click":
                    if (ribbon == null || !ribbon.Click(arg))
                    {
                        Console.WriteLine("No control " + arg);
                    }
                    break;
                case "show":
                    pres.Show = new HostShowWindow(pres);
                    app.ShowBegun(pres.Show);
                    break;
                case "next":
                    pres.Show?.Next();
                    break;
                case "prev":
                    pres.Show?.Previous();
                    break;
                case "end":
                    pres.Show?.Exit();
                    break;
                case "save":
                    pres.Save();
                    Console.WriteLine("Saved " + pres.FullName);
                    break;
                case "close":
                    pres.Close();
                    break;
                case "dialog":
                    foreach (Form form in Application.OpenForms)
                    {
                        Console.WriteLine("dialog \"{0}\"", form.Text);
                        foreach (Control control in controls(form))
                        {
                            Console.WriteLine("   {0} {1}: {2}", control.GetType().Name, control.Name, control.Text);
                        }
                    }
                    break;
                case "set":
                    string[] field = arg.Split(new[] { ' ' }, 2);
                    control(field[0]).Text = field.Length > 1 ? field[1] : "";
                    break;
                case "press":
                    ((Button)control(arg)).PerformClick();
                    break;
                default:
                    Console.WriteLine(Help);
                    break;
            }
            if (pres?.Show != null)
            {
                Console.WriteLine("Showing slide {0} of {1}", pres.Show.CurrentShowPosition, pres.SlideList.Count);
            }
        }
    }
}
