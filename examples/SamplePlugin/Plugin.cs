using System.Windows.Forms;

namespace WSEAddin
{
    /// <summary>
    /// Sample plugin: adds one item to the Plugins menu and keeps, in its own settings, how often
    /// the item was used.
    /// </summary>
    public class Plugin : IPlugin
    {
        public string PluginID { get { return "sample"; } }
        public string PluginName { get { return "Sample plugin"; } }
        public string PluginVersion { get { return "1.0"; } }
        public string PluginAuthor { get { return "WhiteSnake"; } }
        public string PluginContacts { get { return string.Empty; } }

        public event PluginDelegates.ValueEH GetValue;
        public event PluginDelegates.ValueEH SetValue;

        private ToolStripMenuItem item;
        private int used;

        public bool OnLoad(Form mainWindow)
        {
            // The host gives null until this plugin has written a setting.
            this.used = int.Parse(GetValue("used", "0") ?? "0");
            this.item = new ToolStripMenuItem();
            this.item.Click += delegate
            {
                this.used++;
                SetValue("used", this.used.ToString());
                this.ShowUsed();
            };
            this.ShowUsed();
            ((ToolStripMenuItem)mainWindow.MainMenuStrip.Items["mnuPlugins"]).DropDownItems.Add(this.item);
            return true;
        }

        public void OnExit()
        {
            this.item.Dispose();
        }

        private void ShowUsed()
        {
            this.item.Text = string.Format("Sample plugin (used {0} times)", this.used);
        }
    }
}
