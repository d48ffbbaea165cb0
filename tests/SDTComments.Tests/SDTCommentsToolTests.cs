using System;
using System.Reflection;
using System.Windows.Forms;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>The comments window writes what the user submits into the SDT trace log (needs a display).</summary>
    public class SDTCommentsToolTests : IDisposable
    {
        private readonly SDTCommentsTool form_;
        private readonly MemoryAppender log_ = new MemoryAppender();

        public SDTCommentsToolTests()
        {
            form_ = new SDTCommentsTool();   // configures the trace log from SDTConfig.xml beside it
            ((Hierarchy)log4net.LogManager.GetRepository("Caltavex")).Root.AddAppender(log_);
            form_.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            ((Hierarchy)log4net.LogManager.GetRepository("Caltavex")).Root.RemoveAppender(log_);
            form_.Close();
            form_.Dispose();
        }

        private TextBox Box
        {
            get { return (TextBox)form_.Controls["txtDescription_"]; }
        }

        private string[] Logged()
        {
            return Array.ConvertAll(log_.GetEvents(), e => e.Level + " " + e.RenderedMessage);
        }

        [Fact]
        public void SubmitWritesTheCommentToTheTraceLogAndClearsTheBox()
        {
            Box.Text = "Clicked Save, nothing happened";
            ((Button)form_.Controls["btSubmit_"]).PerformClick();

            Assert.Equal(new[] { "INFO Clicked Save, nothing happened" }, Logged());
            Assert.Equal("", Box.Text);
        }

        [Fact]
        public void CtrlEnterSubmitsButAnEmptyBoxWritesNothing()
        {
            MethodInfo keyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
            keyDown.Invoke(Box, new object[] { new KeyEventArgs(Keys.Return | Keys.Control) });
            Box.Text = "Error dialog shown";
            KeyEventArgs ctrlEnter = new KeyEventArgs(Keys.Return | Keys.Control);
            keyDown.Invoke(Box, new object[] { ctrlEnter });

            Assert.Equal(new[] { "INFO Error dialog shown" }, Logged());
            Assert.True(ctrlEnter.SuppressKeyPress);
            Assert.Equal("", Box.Text);
        }
    }
}
