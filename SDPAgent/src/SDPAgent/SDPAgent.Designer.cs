namespace SDPAgent
{
    partial class SDPAgent
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            CanStop = false;
            ServiceName = MyServiceName;
        }
    }
}
