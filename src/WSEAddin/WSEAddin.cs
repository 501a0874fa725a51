using System.Windows.Forms;

namespace WSEAddin
{
    /// <summary>
    /// Плагин для WhiteSnakeEditor. Плагин имеет делегаты-события SetValue и GetValue,
    /// через которые он читает и записывает свои параметры в конфигурации программы.
    /// </summary>
    public interface IPlugin {
        /// <summary>
        /// Used to name the plugin's config node, so it should stay stable between versions.
        /// </summary>
        string PluginID { get; }
        string PluginName { get; }
        string PluginVersion { get; }
        string PluginAuthor { get; }
        string PluginContacts { get; }

        /// <summary>
        /// Загрузка плагина. Под загрузкой мы понимаем добавление
        /// подменю в меню Plugins, установку необходимых параметров,
        /// если необходимо, создание своей вкладки и т.п.
        /// </summary>
        /// <param name="mainWindow">Главное окно программы</param>
        /// <returns>false - ошибка загрузки, нужно удалить объект из памяти</returns>
        bool OnLoad(Form mainWindow);
        
        /// <summary>
        /// Выгрузка плагина.
        /// Во время выхода из программы вызывается OnExit,
        /// также во время вызова метода нужно освободить ресурсы, которые больше не будут использоваться.
        /// </summary>
        void OnExit();

        /// <summary>
        /// The host fires nothing here; the plugin raises these to read or write its own settings.
        /// </summary>
        event PluginDelegates.ValueEH GetValue;
        /// <summary>
        /// Raised by the plugin as (name, value); the host stores it and returns null.
        /// </summary>
        event PluginDelegates.ValueEH SetValue;
    }

    /// <summary>
    /// delegate method decl
    /// </summary>
    public class PluginDelegates
    {
        /// <summary>
        /// Both arguments are strings: a setting name, then a value or a default.
        /// </summary>
        public delegate string ValueEH(string n, string v);
    }
}
