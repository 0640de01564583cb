// Stand-in for BepInEx, the plug-in loader: the plug-in attribute, the base class with its
// settings and log, and the keyboard shortcut. Settings live in memory only.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public Configuration.ConfigFile Config { get; } = new Configuration.ConfigFile();
        protected Logging.ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)GetType().GetCustomAttributes(typeof(BepInPlugin), false).Single();
            Logger = new Logging.ManualLogSource(info.Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string nome;
        public ManualLogSource(string nome) { this.nome = nome; }
        /// <summary>
        /// Lines go straight to the console here, whereas BepInEx hands them to its log listeners.
        /// </summary>
        public void LogInfo(object texto) => Console.WriteLine("[Info   :" + nome + "] " + texto);
        public void LogError(object texto) => Console.WriteLine("[Error  :" + nome + "] " + texto);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, object> entradas = new Dictionary<string, object>();

        /// <summary>
        /// The description is dropped here, whereas BepInEx keeps it with the entry and writes it
        /// into the config file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string nome = section + "." + key;
            if (!entradas.TryGetValue(nome, out object entrada))
                entradas[nome] = entrada = new ConfigEntry<T> { Value = defaultValue };
            return (ConfigEntry<T>)entrada;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        private readonly KeyCode[] modificadores;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; modificadores = modifiers; }

        // The main key went down this frame while every modifier is held.
        public bool IsDown() => Input.GetKeyDown(MainKey) && modificadores.All(Input.GetKey);

        public override string ToString() => string.Join(" + ", new[] { MainKey }.Concat(modificadores));
    }
}
