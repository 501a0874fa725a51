using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using WSEAddin;
using System.Windows.Forms;

namespace WhiteSnake
{
    /// <summary>
    /// 0.22: Плагины для Whitesnake.
    /// Про плагины: папка plugins/*.dll
    /// Интерфейс для плагина: файл WSEAddin.cs
    /// Плагин должен иметь точку входа WSEAddin.Plugin : IPlugin,
    /// нулевой конструктор без параметров, ничего не забыть из интерфейса
    /// <para />Зачем плагины для WSNakeEditor: увеличитиь функционал, например,
    /// добавить поддержку редактирования и компиляции файлов .pwn
    /// </summary>
    public static class PluginEngine
    {
        /// <summary>
        /// Stays null until LoadPlugins runs; Callback before that throws a NullReferenceException.
        /// </summary>
        public static List<PluginProfile> Plugins = null;

        /// <summary>
        /// Start-up method
        /// </summary>
        public static void LoadPlugins()
        {
            // Always a fresh list, so a second call drops every profile already loaded; instances
            // are not unloaded.
            PluginEngine.Plugins = new List<PluginProfile>();

            // Search ./plugins/*.dll; without that folder there are no plugins
            string dir = string.Format("{0}{1}plugins{1}", Application.StartupPath, Path.DirectorySeparatorChar);
            if (!Directory.Exists(dir)) return;
            string[] files = Directory.GetFiles(
                dir,
                "*.dll",
                SearchOption.TopDirectoryOnly);
            // One bad DLL is reported and skipped so the rest still load.
            foreach (string filename in files)
            {
                try
                {
                    // LoadFile loads by exact path into the current domain; the assembly stays
                    // loaded even when the checks below reject it.
                    Assembly asm = Assembly.LoadFile(filename);
                    // The entry point is found by this exact full type name, not by scanning for
                    // IPlugin implementers.
                    Type t = asm.GetType("WSEAddin.Plugin");
                    if(t == null) throw new NotSupportedException("This is not WhiteSnake Editor plugin (not found WSEAddin.Plugin).");
                    // Needs a public parameterless constructor; a constructor that throws surfaces
                    // here as the load error.
                    object inst = Activator.CreateInstance(t);
                    if (inst == null) throw new NotSupportedException("This plugin cannot be loaded (failed to reflect IPlugin).");
                    Plugins.Add(new PluginProfile(t, inst));
                }
                catch (Exception X)
                {
                    // Only the exception message is shown, not the stack trace.
                    MessageBox.Show(
                        string.Format("Could not load plugin '{0}', error was:{1}{1}{2}",
                        new FileInfo(filename).Name, Environment.NewLine, X.Message),
                        "Plugin engine error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Calls the named method on every plugin in load order; an exception from one plugin stops
        /// the loop for the rest.
        /// </summary>
        public static void Callback(string name, object[] args)
        {
            foreach (PluginProfile pp in Plugins)
            {
                pp.Callback(name, args);
            }
        }
    }

    /// <summary>
    /// Представляет загруженный плагин
    /// </summary>
    public class PluginProfile
    {
        /// <summary>
        /// Тип точки входа плагина
        /// </summary>
        public Type PType = null;
        
        /// <summary>
        /// Точка входа плагина
        /// </summary>
        public IPlugin PInstance = null;

        /// <summary>
        /// If the instance does not implement IPlugin, the as-cast yields null and the event
        /// subscription throws.
        /// </summary>
        public PluginProfile(Type ptype, object pinstance)
        {
            this.PType = ptype;
            this.PInstance = pinstance as IPlugin;
            this.PInstance.SetValue += new PluginDelegates.ValueEH(PInstance_SetValue);
            this.PInstance.GetValue += new PluginDelegates.ValueEH(PInstance_GetValue);
        }

        /// <summary>
        /// Late-bound call by method name; a plugin without that method makes InvokeMember throw
        /// MissingMethodException.
        /// </summary>
        public object Callback(string name, object[] args)
        {
            return PType.InvokeMember(name, BindingFlags.InvokeMethod, null, PInstance, args);
        }

        /// <summary>
        /// Each plugin gets its own config node "plugin_" + PluginID, created on first write; two
        /// plugins with the same ID share settings.
        /// </summary>
        public string PInstance_SetValue(string vName, string value)
        {
            string pnodeName = "plugin_" + this.PInstance.PluginID;
            if(Program.Cfg.GetCountOfNodesWithName(pnodeName) == 0)
                Program.Cfg.AddNode(pnodeName);
            Program.Cfg[pnodeName].SetValue(vName, value);
            return null;
        }

        /// <summary>
        /// Returns null, not defaultValue, when the plugin has never written a setting.
        /// </summary>
        public string PInstance_GetValue(string vName, string defaultValue)
        {
            string pnodeName = "plugin_" + this.PInstance.PluginID;
            if (Program.Cfg.GetCountOfNodesWithName(pnodeName) == 0)
                return null;
            return Program.Cfg[pnodeName].GetValue(vName, defaultValue);
        }
    }
}
