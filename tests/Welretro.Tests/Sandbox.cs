using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welretro.Tests
{
	/// <summary>
	/// A temporary application data folder (XDG_CONFIG_HOME, which Mono reads for
	/// ApplicationData), the module server stand-in on the tests' App.config address, and a run
	/// of MainForm as Program.Main runs it, with its dialogs answered and recorded.
	/// </summary>
	internal sealed class Sandbox : IDisposable
	{
		public readonly string appData = Path.Combine(Path.GetTempPath(), "welretro-" + Guid.NewGuid().ToString("N"));

		/// <summary>Each dialog that appeared, as "caption: text".</summary>
		public readonly List<string> dialogs = new List<string>();

		/// <summary>The button that a message box is answered with; its only button when it lacks this one.</summary>
		public Func<string, DialogResult> answer = text => DialogResult.Cancel;

		private readonly string previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

		private readonly List<Process> processes = new List<Process>();

		private Process server;

		private MainForm form;

		public Sandbox(bool withServer = true)
		{
			Directory.CreateDirectory(this.appData);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", this.appData);
			if (withServer)
			{
				this.startServer();
			}
		}

		public string programDir
		{
			get { return Path.Combine(this.appData, "Welretro", "KutatasiModulKezelo"); }
		}

		public string ruleSets(string product, string version)
		{
			return Path.Combine(this.appData, "Fenverix", product, version, "RuleSets");
		}

		public void addProduct(string product, string version)
		{
			Directory.CreateDirectory(this.ruleSets(product, version));
		}

		/// <summary>Puts a module's files into a product's RuleSets, its .rul with the given Version.</summary>
		public void addModule(string product, string version, string id, string moduleVersion)
		{
			this.addProduct(product, version);
			File.WriteAllText(Path.Combine(this.ruleSets(product, version), id + ".rul"), "[Details]\nVersion=" + moduleVersion + "\n");
			File.WriteAllText(Path.Combine(this.ruleSets(product, version), id + ".qry"), "");
		}

		/// <summary>Runs a copy of a harmless program under the given process name.</summary>
		public void runProcessNamed(string name)
		{
			string program = Path.Combine(this.appData, name);
			File.Copy("/bin/sleep", program);
			this.processes.Add(Process.Start(new ProcessStartInfo(program, "60") { UseShellExecute = false }));
		}

		public void startServer()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(root, "stubs", "server")))
			{
				root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
			}
			this.server = Process.Start(new ProcessStartInfo("python3", "-m http.server 8766 --bind 127.0.0.1 --directory \"" + Path.Combine(root, "stubs", "server") + "\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			});
			for (int i = 0; i < 100; i++)
			{
				try
				{
					new TcpClient("127.0.0.1", 8766).Close();
					return;
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
		}

		public static T control<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		public static string status(MainForm form, string label)
		{
			return control<StatusStrip>(form, "MainStatusStrip").Items[label].Text;
		}

		/// <summary>Raises KeyDown on a control, as a key press does.</summary>
		public static void press(Control target, Keys key)
		{
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { new KeyEventArgs(key) });
		}

		/// <summary>
		/// Runs a new MainForm until it closes. After its Shown handler, each step runs in turn
		/// while no dialog is open and the main panel is enabled; the form is closed after the
		/// last one. An exception in the form or a step fails the run, as does a run that does
		/// not end within a minute.
		/// </summary>
		public MainForm run(params Action<MainForm>[] steps)
		{
			MainForm form = null;
			this.onUiThread(() =>
			{
				form = this.form = new MainForm();
				Exception failure = null;
				bool shown = false, busy = false;
				int next = 0;
				DateTime deadline = DateTime.Now.AddSeconds(60);
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
				ThreadExceptionEventHandler onError = (sender, e) =>
				{
					failure = failure ?? e.Exception;
					form.Close();
				};

				form.Shown += (sender, e) => shown = true;
				timer.Tick += (sender, e) =>
				{
					if (DateTime.Now > deadline)
					{
						failure = failure ?? new TimeoutException("The main window did not close.");
						form.Close();
					}
					if (!shown || busy || form.IsDisposed || !control<Panel>(form, "MainPanel").Enabled || Application.OpenForms.Cast<Form>().Any(open => open != form && open.Visible))
					{
						return;
					}
					busy = true;
					try
					{
						if (next < steps.Length)
						{
							steps[next++](form);
						}
						else
						{
							form.Close();
						}
					}
					catch (Exception exception)
					{
						failure = failure ?? exception;
						form.Close();
					}
					busy = false;
				};

				Application.ThreadException += onError;
				timer.Start();
				try
				{
					Application.Run(form);
				}
				finally
				{
					timer.Dispose();
					Application.ThreadException -= onError;
				}
				if (failure != null)
				{
					ExceptionDispatchInfo.Capture(failure).Throw();
				}
			});
			return form;
		}

		/// <summary>
		/// Runs the action on a new thread, as a program's UI thread, answering every dialog that
		/// is not the main window; an exception of the action is thrown again here.
		/// </summary>
		public void onUiThread(Action action)
		{
			Exception failure = null;
			Thread thread = new Thread(() =>
			{
				using (System.Windows.Forms.Timer dialogTimer = new System.Windows.Forms.Timer { Interval = 50 })
				{
					dialogTimer.Tick += (sender, e) =>
					{
						Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open != this.form && open.Visible);
						if (dialog != null)
						{
							this.answerDialog(dialog);
						}
					};
					dialogTimer.Start();
					try
					{
						action();
					}
					catch (Exception exception)
					{
						failure = exception;
					}
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (failure != null)
			{
				ExceptionDispatchInfo.Capture(failure).Throw();
			}
		}

		private void answerDialog(Form dialog)
		{
			if (dialog is HelpForm)
			{
				this.dialogs.Add(dialog.Text);
				((Button)dialog.CancelButton).PerformClick();
				return;
			}
			// Mono's message box keeps its text and buttons in private fields.
			string text = (string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
			Button[] buttons = (Button[])dialog.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
			DialogResult wanted = this.answer(text);

			this.dialogs.Add(dialog.Text + ": " + text);
			(buttons.FirstOrDefault(button => button != null && button.DialogResult == wanted) ?? buttons.First(button => button != null)).PerformClick();
		}

		public void Dispose()
		{
			foreach (Process process in this.processes.Concat(new[] { this.server }).Where(process => process != null))
			{
				process.Kill();
				process.WaitForExit();
			}
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", this.previousConfigHome);
			Directory.Delete(this.appData, true);
		}
	}
}
