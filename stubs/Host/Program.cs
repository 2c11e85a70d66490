// Stand-in for the host CAD program: a small console host that reads an add-in manifest (.addin),
// loads the add-in's assembly, calls OnStartup, opens a model file, runs one of the manifest's
// commands as a button press would, prints its Result and message and the add-in's windows, and
// keeps the message loop running while they are open. Not the host program itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;
using WinFormsApp = System.Windows.Forms.Application;

namespace Host
{
    public static class Program
    {
        const string Usage = "usage: Host.exe MANIFEST.addin MODEL.xml COMMAND [--as-new] [--save-as PATH] [--login-refused]\n" +
            "       [--save] [--addins-dir DIR] [--close-after SECONDS] [--click NAME,...]";

        [STAThread]
        public static int Main(string[] args)
        {
            List<string> a = args.ToList();
            bool Flag(string name) => a.Remove(name);
            string Option(string name)
            {
                int i = a.IndexOf(name);
                if (i < 0 || i + 1 >= a.Count) return null;
                string value = a[i + 1];
                a.RemoveRange(i, 2);
                return value;
            }
            bool asNew = Flag("--as-new"), save = Flag("--save");
            if (Flag("--login-refused")) AdWebServicesBase.LoginSucceeds = false;
            UIDocument.SaveAsPath = Option("--save-as");
            string addins = Option("--addins-dir") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AddInHost", "Addins");
            double closeAfter = double.Parse(Option("--close-after") ?? "-1", System.Globalization.CultureInfo.InvariantCulture);
            string[] clicks = (Option("--click") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (a.Count != 3)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            // The manifest names the assembly (relative to the manifest), the application class and the commands.
            XElement manifest = XDocument.Load(a[0]).Root;
            string addinDir = Path.GetDirectoryName(Path.GetFullPath(a[0]));
            // An assembly the add-in asks for under another version (002's form resources name their
            // reader's assembly at version 4.0.0.0) is taken from the add-in's folder.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string file = Path.Combine(addinDir, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            Assembly assembly = Assembly.LoadFrom(Path.Combine(addinDir, (string)manifest.Attribute("Assembly")));
            string command = manifest.Elements("Command").Select(c => c.Value.Trim()).FirstOrDefault(c => c == a[2] || c.EndsWith("." + a[2]));
            if (command == null)
            {
                Console.Error.WriteLine($"{a[2]} is no command of {a[0]}");
                return 2;
            }
            RevitApp app = new RevitApp { CurrentUserAddinsLocation = Directory.CreateDirectory(addins).FullName };

            UIControlledApplication controlled = new UIControlledApplication();
            IExternalApplication addIn = null;
            if (manifest.Attribute("Application") != null)
            {
                addIn = (IExternalApplication)Activator.CreateInstance(assembly.GetType((string)manifest.Attribute("Application"), true));
                try
                {
                    Console.WriteLine("OnStartup: " + addIn.OnStartup(controlled));
                }
                catch (Exception e)
                {
                    Console.WriteLine("OnStartup could not run" + (e.Message.Contains("PresentationCore") ? " (WPF is missing under Mono)" : "") + ": " + e.Message);
                }
                foreach (RibbonPanel panel in controlled.Panels)
                    foreach (PushButtonData button in panel.Items.OfType<PushButtonData>())
                        Console.WriteLine($"button: {panel.Tab} / {panel.Name} / {button.Text.Replace('\n', ' ')} -> {button.ClassName}");
            }

            Document doc = Document.Open(app, a[1], asNew);
            UIApplication uiApp = new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) };
            Console.WriteLine($"model: {(doc.PathName.Length > 0 ? doc.PathName : "(new, unsaved)")}, modified: {doc.IsModified}");

            // Each window the add-in opens is printed when first seen; --close-after closes the topmost one
            // that long after it opened or came back on top; --click presses the first one's named controls in turn.
            Dictionary<Form, DateTime> seen = new Dictionary<Form, DateTime>();
            bool done = false;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in WinFormsApp.OpenForms.Cast<Form>().ToList())
                {
                    if (!seen.ContainsKey(f))
                    {
                        if (seen.Count == 0 && clicks.Length > 0) f.BeginInvoke((Action)(() => { foreach (string name in clicks) Press(f, name); }));
                        seen[f] = DateTime.Now;
                        Console.WriteLine($"window: \"{f.Text}\"");
                        PrintLabels(f);
                    }
                    else if (f != WinFormsApp.OpenForms[WinFormsApp.OpenForms.Count - 1])
                    {
                        seen[f] = DateTime.Now;
                    }
                    else if (closeAfter >= 0 && (DateTime.Now - seen[f]).TotalSeconds >= closeAfter)
                    {
                        Console.WriteLine($"closing window \"{f.Text}\"");
                        f.Close();
                    }
                }
                if (done && WinFormsApp.OpenForms.Count == 0) WinFormsApp.ExitThread();
            };
            timer.Start();

            // A button press: the command gets the running application with the open model.
            string message = "";
            IExternalCommand cmd = (IExternalCommand)Activator.CreateInstance(assembly.GetType(command, true));
            Result result = cmd.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
            Console.WriteLine($"{command}: Result {result}" + (string.IsNullOrEmpty(message) ? "" : $", message: {message}"));
            done = true;
            if (WinFormsApp.OpenForms.Count > 0) WinFormsApp.Run();
            timer.Stop();

            if (save)
            {
                try
                {
                    if (doc.PathName.Length > 0) doc.Save();
                    else uiApp.ActiveUIDocument.SaveAs();
                    Console.WriteLine("saved: " + doc.PathName);
                }
                catch (Exception e)
                {
                    Console.WriteLine("not saved: " + e.Message);
                }
            }
            addIn?.OnShutdown(controlled);
            return result == Result.Succeeded ? 0 : 1;
        }

        /// <summary>A person's click on the form's control of that name; HelpButton is the title bar's help button.</summary>
        static void Press(Form form, string name)
        {
            Console.WriteLine($"clicking {name} on \"{form.Text}\"");
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            if (name == "HelpButton") typeof(Form).GetMethod("OnHelpButtonClicked", flags).Invoke(form, new object[] { new System.ComponentModel.CancelEventArgs() });
            foreach (Control c in form.Controls.Find(name, true)) typeof(Control).GetMethod("OnClick", flags).Invoke(c, new object[] { EventArgs.Empty });
        }

        static void PrintLabels(Control control)
        {
            foreach (Control c in control.Controls)
            {
                if (c is Label) Console.WriteLine($"  label: {c.Text}");
                PrintLabels(c);
            }
        }
    }
}
