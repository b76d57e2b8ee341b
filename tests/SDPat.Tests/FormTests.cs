using System;
using System.Windows.Forms;
using Xunit;

namespace SDPat.Tests
{
    public class FormTests
    {
        [Fact]
        public void ProgramOpensTheWindowWithItsIconAndControls()
        {
            Form shown = null;
            string missing = null;
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                Application.Idle -= idle;
                shown = Application.OpenForms[0];
                foreach (string name in new[] { "portCBO", "spBTN", "dpBTN", "rebootCHK" })
                {
                    if (shown.Controls[name] == null)
                        missing = name;
                }
                shown.Close();
            };
            Application.Idle += idle;

            typeof(FRM).Assembly.EntryPoint.Invoke(null, null);

            Assert.IsType<FRM>(shown);
            Assert.Equal("PC", shown.Text);
            Assert.NotSame(new Form().Icon, shown.Icon);
            Assert.Null(missing);
        }
    }
}
