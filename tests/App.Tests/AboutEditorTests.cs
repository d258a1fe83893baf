using System;
using System.ComponentModel;
using System.Data.CData.SAP;
using System.Diagnostics;
using System.Drawing.Design;
using System.IO;
using System.Threading;
using Xunit;

namespace App.Tests {
	// The editor of SAPDataAdapter.About, got and called as a property grid does.
	public class AboutEditorTests {
		class Context : ITypeDescriptorContext {
			public Context(PropertyDescriptor property) {
				this.PropertyDescriptor = property;
			}

			public PropertyDescriptor PropertyDescriptor { get; private set; }
			public IContainer Container { get { return null; } }
			public object Instance { get { return null; } }
			public void OnComponentChanged() { }
			public bool OnComponentChanging() { return true; }
			public object GetService(Type serviceType) { return null; }
		}

		[Fact]
		public void Editing_opens_the_web_page_the_default_value_ends_with_and_keeps_the_value() {
			PropertyDescriptor about = TypeDescriptor.GetProperties(typeof(SAPDataAdapter))["About"];
			UITypeEditor editor = (UITypeEditor)about.GetEditor(typeof(UITypeEditor));
			Context context = new Context(about);
			string text = (string)((DefaultValueAttribute)about.Attributes[typeof(DefaultValueAttribute)]).Value;
			// A stand-in xdg-open, first on PATH, records the address it is given.
			string opener = Path.Combine(Path.GetTempPath(), "opener-" + Guid.NewGuid().ToString("N"));
			string recorded = Path.Combine(opener, "address");
			Directory.CreateDirectory(opener);
			// The script writes to a ".part" file and then renames it, so the polling loop never
			// reads a half-written address.
			File.WriteAllText(Path.Combine(opener, "xdg-open"), "#!/bin/sh\nprintf '%s' \"$1\" > '" + recorded + ".part' && mv '" + recorded + ".part' '" + recorded + "'\n");
			using (Process chmod = Process.Start("chmod", "+x " + Path.Combine(opener, "xdg-open")))
				chmod.WaitForExit();
			string path = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", opener + Path.PathSeparator + path);
			try {
				Assert.Equal(UITypeEditorEditStyle.Modal, editor.GetEditStyle(context));
				object value = "the value";
				Assert.Same(value, editor.EditValue(context, null, value));
				// The opener runs as a separate process and may still be running after EditValue
				// returns, so the test polls every 100 ms for at most 10 seconds.
				for (int waited = 0; waited < 10000 && !File.Exists(recorded); waited += 100)
					Thread.Sleep(100);
				// The expected host is everything after the last " - " in the default value; the
				// +3 skips that separator.
				Assert.Equal("http://" + text.Substring(text.LastIndexOf(" - ") + 3), File.ReadAllText(recorded));
			} finally {
				// PATH is process-wide, so it is restored in finally; otherwise later tests would
				// still find the fake xdg-open first.
				Environment.SetEnvironmentVariable("PATH", path);
				Directory.Delete(opener, true);
			}
		}
	}
}
