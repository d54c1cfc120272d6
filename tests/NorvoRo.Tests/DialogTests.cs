using System.Windows.Forms;
using NorvoRo.Dialogs;
using Xunit;

namespace NorvoRo.Tests {
	public class DialogTests {
		[Fact]
		public void MsgBoxShowsAndCloses() {
			using (var mb = new MsgBox()) {
				mb.Shown += (s, e) => mb.BeginInvoke(new MethodInvoker(() => ((Button)mb.Controls.Find("btOK", true)[0]).PerformClick()));
				Assert.Equal(DialogResult.OK, mb.ShowDialog(null, "msg", "title", true, true));
			}
		}
	}
}
