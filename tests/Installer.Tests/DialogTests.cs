/*
 * Drives the target dialog in-process. RunDialog clears the static Program.UsbInstall and
 * Program.ExitNow flags and runs Form1 on a message loop. Each test acts on the shown form, then
 * reads back the flags the dialog left.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace Installer.Tests
{
    //
    // The dialog Program.Main shows when no target is given
    //
    public class DialogTests
    {
        // Runs Form1 as Program.Main does; Press acts on the dialog once it is shown
        private static bool RunDialog(Action<Form1> Press)
        {
            bool HddCheckedAtLoad = false;

            // These are reset first so that a value left by an earlier run cannot satisfy this
            // run's asserts.
            Program.UsbInstall = false;
            Program.ExitNow = false;

            Form1 Dialog = new Form1();
            Dialog.Shown += (sender, e) =>
            {
                // This is read before Press changes anything, so it reflects the selection the
                // form starts with.
                HddCheckedAtLoad = ((RadioButton)Dialog.Controls["HDD_RadioButton"]).Checked;
                Press(Dialog);
            };
            // This blocks until the form closes, so Press must close it or the test never returns.
            Application.Run(Dialog);
            return (HddCheckedAtLoad);
        }

        [Fact]
        public void OkGoesOnWithTheCheckedTarget()
        {
            bool HddCheckedAtLoad = RunDialog(Dialog =>
            {
                ((RadioButton)Dialog.Controls["USB_RadioButton"]).Checked = true;
                ((Button)Dialog.Controls["SysDiag_OkButton"]).PerformClick();
            });

            Assert.True(HddCheckedAtLoad);
            Assert.True(Program.UsbInstall);
            Assert.False(Program.ExitNow);
        }

        [Fact]
        public void CancelOrClosingTheWindowEndsTheRun()
        {
            RunDialog(Dialog => ((Button)Dialog.Controls["SysDiag_CancelButton"]).PerformClick());
            Assert.True(Program.ExitNow);

            RunDialog(Dialog => Dialog.Close());
            Assert.True(Program.ExitNow);
        }
    }
}
