using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RobRunCN.Tests
{
    public class WindowTests
    {
        /// <summary>The window with its drop handler raised as Windows Forms raises it on a drop.</summary>
        class DropForm : MainForm
        {
            public void Drop(string folder)
            {
                DataObject data = new DataObject(DataFormats.FileDrop, new[] { folder });
                OnDragDrop(new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            }
        }

        [Fact]
        public void DroppedGameFolderEnablesInstall()
        {
            // The test process's registry holds no SteamPath, so the window finds no game.
            using (Sandbox sandbox = new Sandbox())
            using (DropForm form = new DropForm())
            {
                form.Show();
                FlatBtn install = form.Controls.OfType<FlatBtn>().First(b => b.Text == "一键汉化");
                Assert.False(install.Enabled);
                form.Drop(sandbox.Game);
                Assert.True(install.Enabled);
            }
        }
    }
}
