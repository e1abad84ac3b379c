/*
 * Integration tests drive the licence dialog and the LicenseManager singleton against the real
 * license.json in the user's local application data folder. Dialog tests build and show the form
 * on a dedicated STA thread and rethrow any failure on the test thread. Manager tests call
 * Activate, LoadAndValidate and Deactivate directly and check IsLicensed, CurrentKey, the state
 * event and whether the file exists. Tests that write the file delete it afterwards so later tests
 * start unlicensed.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DomainRegister.Tests
{
    // The dialog and the manager share one singleton and one license.json, so these run one after another.
    public class LicenseTests
    {
        /// <summary>
        /// The tests treat this as the manager's licence file, creating, checking and deleting it
        /// directly rather than through the manager.
        /// </summary>
        private static readonly string LicenseFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DomCatchGoDad", "license.json");

        /// <summary>
        /// WinForms controls and the clipboard need a single-threaded apartment, so each dialog
        /// test gets its own STA thread, and the form is disposed whether the test action returns
        /// or throws.
        /// </summary>
        private static void OnStaThread(Action<frmLicense> test)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    using (var form = new frmLicense())
                    {
                        form.Show();
                        // Processes pending window messages once so the shown form settles before
                        // the test reads its controls.
                        Application.DoEvents();
                        test(form);
                    }
                }
                catch (Exception e)
                {
                    // The exception is kept rather than left unhandled, because one thrown on this
                    // thread would not reach xUnit; after Join it is rethrown wrapped on the
                    // test's thread.
                    failure = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null) throw new Exception("on the dialog's thread", failure);
        }

        /// <summary>
        /// Searches all child controls recursively by Name; taking the first result throws
        /// IndexOutOfRangeException when no control has that name, which fails the test.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        [Fact]
        public void Dialog_ShowsMachineIdAndFreeEvaluationMode()
        {
            OnStaThread(form =>
            {
                string id = LicenseManager.Instance.MachineId;
                // The machine id must be four hyphen-separated groups of four uppercase
                // hexadecimal digits, the shape FormatKey produces.
                Assert.Matches("^[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}$", id);
                Assert.Equal(id, Find<TextBox>(form, "txtMachineId").Text);
                Assert.Contains("Free Evaluation Mode", Find<Label>(form, "lblStatusBadge").Text);
                Assert.Equal("Activate License", Find<Button>(form, "btnActivate").Text);
            });
        }

        [Fact]
        public void CopyId_PutsMachineIdOnClipboard()
        {
            OnStaThread(form =>
            {
                var button = Find<Button>(form, "btnCopyId");
                button.PerformClick();
                // The changed button text shows the click handler ran, and Clipboard.GetText works
                // here only because this is an STA thread.
                Assert.Equal("Copied!", button.Text);
                Assert.Equal(LicenseManager.Instance.MachineId, Clipboard.GetText());
            });
        }

        [Fact]
        public void Activate_RefusesBlankAndWrongKeys()
        {
            // Neither a whitespace-only key nor a well-formed wrong key may license the machine or
            // leave a licence file behind.
            Assert.False(LicenseManager.Instance.Activate("  "));
            Assert.False(LicenseManager.Instance.Activate("ABCD-1234-EFGH-5678"));
            Assert.False(LicenseManager.Instance.IsLicensed);
            Assert.False(File.Exists(LicenseFile));
        }

        [Theory]
        [InlineData("{\"MachineId\":\"0000-0000-0000-0000\",\"LicenseKey\":\"ABCD-1234-EFGH-5678\"}")]
        [InlineData("not json")]
        [InlineData("{\"MachineId\":\"THIS\",\"LicenseKey\":\"ABCD-1234-EFGH-5678\"}")]
        public void LoadAndValidate_RefusesForeignCorruptAndWrongKeyFiles(string json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LicenseFile));
            // THIS becomes the real machine id, so the third row tests this machine with a wrong
            // key, unlike the first row's foreign id and the second row's unparsable text.
            File.WriteAllText(LicenseFile, json.Replace("THIS", LicenseManager.Instance.MachineId));
            try
            {
                LicenseManager.Instance.LoadAndValidate();
                Assert.False(LicenseManager.Instance.IsLicensed);
                Assert.Null(LicenseManager.Instance.CurrentKey);
            }
            finally
            {
                // Deleted even when an assertion fails, so later tests start unlicensed.
                File.Delete(LicenseFile);
            }
        }

        [Fact]
        public void Deactivate_DeletesFileAndRaisesStateChanged()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LicenseFile));
            // Any content serves, since the test only checks that Deactivate removes the file.
            File.WriteAllText(LicenseFile, "{}");
            int raised = 0;
            Action handler = () => raised++;
            LicenseManager.Instance.LicenseStateChanged += handler;
            LicenseManager.Instance.Deactivate();
            // Unsubscribed before the asserts so later tests cannot raise this counter on the
            // shared singleton, leaving exactly one counted call.
            LicenseManager.Instance.LicenseStateChanged -= handler;
            Assert.Equal(1, raised);
            Assert.False(File.Exists(LicenseFile));
            Assert.False(LicenseManager.Instance.IsLicensed);
        }
    }
}
