// Stand-in for the plug-in loader: the plug-in base class, its settings file and its log,
// written from what the mod, the example and the tests call. Not the loader: a plain replacement.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        /// <summary>The path of the plug-in's DLL.</summary>
        public string Location { get; internal set; }
    }

    /// <summary>Its log is named after the plug-in; its settings file is BepInEx/config/&lt;guid&gt;.cfg under the current folder (the game's folder).</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin datos = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Metadata = datos, Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(datos.Name);
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", datos.GUID + ".cfg"));
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes each line as "[Level:Source] text" to standard output.</summary>
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        void Escribir(string nivel, object texto) { Console.WriteLine("[" + nivel + ":" + SourceName + "] " + texto); }
        public void LogInfo(object data) => Escribir("Info", data);
        public void LogWarning(object data) => Escribir("Warning", data);
        public void LogError(object data) => Escribir("Error", data);
        public void LogDebug(object data) => Escribir("Debug", data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public bool Equals(ConfigDefinition o) => o != null && o.Section == Section && o.Key == Key;
        public override bool Equals(object o) => Equals(o as ConfigDefinition);
        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();
    }

    public abstract class AcceptableValueBase
    {
        /// <summary>The value if acceptable, else the nearest acceptable one, or null when there is none.</summary>
        internal abstract object Ajustar(object valor);
        internal abstract string Describir();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        internal override object Ajustar(object valor) =>
            MinValue.CompareTo(valor) > 0 ? MinValue : MaxValue.CompareTo(valor) < 0 ? MaxValue : valor;
        internal override string Describir() => "From " + ConfigFile.Texto(MinValue) + " to " + ConfigFile.Texto(MaxValue);
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; }
        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }
        internal override object Ajustar(object valor) => AcceptableValues.Contains((T)valor) ? valor : null;
        internal override string Describir() => string.Join(", ", AcceptableValues.Select(v => ConfigFile.Texto(v)));
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        internal abstract object Caja { get; set; }
        internal abstract object PorDefecto { get; }
        internal Type Tipo => PorDefecto.GetType();
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T valor;
        readonly T inicial;
        internal ConfigEntry(ConfigDefinition definicion, T porDefecto, ConfigDescription descripcion)
        {
            Definition = definicion;
            Description = descripcion;
            inicial = porDefecto;
            valor = porDefecto;
        }

        /// <summary>Kept inside its acceptable values (a value outside a list is not taken); SettingChanged is raised when it changes.</summary>
        public T Value
        {
            get { return valor; }
            set
            {
                // A value outside an AcceptableValueList gives null here, so the old value is
                // kept; BepInEx instead replaces it with the list's first value.
                object ajustado = Description.AcceptableValues != null ? Description.AcceptableValues.Ajustar(value) : value;
                if (ajustado == null || EqualityComparer<T>.Default.Equals((T)ajustado, valor)) return;
                T nuevo = (T)ajustado;
                valor = nuevo;
                // Raising SettingChanged here writes nothing to disk in this stub, while BepInEx
                // saves the file on every change when SaveOnConfigSet is on, as it is by default.
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler SettingChanged;
        internal override object Caja { get { return valor; } set { Value = (T)value; } }
        internal override object PorDefecto => inicial;
    }

    public class ConfigFile
    {
        readonly string ruta;
        readonly Dictionary<ConfigDefinition, string> leidos = new Dictionary<ConfigDefinition, string>();
        readonly List<ConfigEntryBase> entradas = new List<ConfigEntryBase>();

        /// <summary>Reads the file when there is one: "[Section]" lines and "Key = Value" lines.</summary>
        public ConfigFile(string configPath)
        {
            ruta = configPath;
            if (!File.Exists(ruta)) return;
            string seccion = "";
            foreach (string bruta in File.ReadAllLines(ruta))
            {
                string linea = bruta.Trim();
                if (linea.StartsWith("[") && linea.EndsWith("]")) seccion = linea.Substring(1, linea.Length - 2);
                else if (!linea.StartsWith("#") && linea.Contains("="))
                {
                    int i = linea.IndexOf('=');
                    leidos[new ConfigDefinition(seccion, linea.Substring(0, i).Trim())] = linea.Substring(i + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>The value from the file when it has one that can be read (and is acceptable), else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigDefinition def = new ConfigDefinition(section, key);
            // Binding a key again under another type adds a second entry here, whereas BepInEx
            // returns the existing entry cast to the new type, and that cast throws.
            ConfigEntry<T> previa = entradas.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Definition.Equals(def));
            if (previa != null) return previa;
            ConfigEntry<T> entrada = new ConfigEntry<T>(def, defaultValue, configDescription ?? new ConfigDescription(""));
            if (leidos.TryGetValue(def, out string texto))
            {
                try { entrada.Value = (T)Leer(texto, typeof(T)); }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is NotSupportedException) { }
            }
            // Binding never writes the file in this stub; BepInEx saves after each Bind while
            // SaveOnConfigSet is on, so here the file changes only when Save is called.
            entradas.Add(entrada);
            return entrada;
        }

        /// <summary>Takes the entry out: it is no longer saved.</summary>
        public bool Remove(ConfigDefinition key) => entradas.RemoveAll(e => e.Definition.Equals(key)) > 0;

        /// <summary>Writes every bound entry, section by section, with its description and "Key = Value".</summary>
        public void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> seccion in entradas.GroupBy(e => e.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.AppendLine("[" + seccion.Key + "]").AppendLine();
                foreach (ConfigEntryBase e in seccion)
                {
                    sb.AppendLine("## " + e.Description.Description);
                    sb.AppendLine("# Setting type: " + e.Tipo.Name);
                    sb.AppendLine("# Default value: " + Texto(e.PorDefecto));
                    if (e.Description.AcceptableValues != null) sb.AppendLine("# Acceptable values: " + e.Description.AcceptableValues.Describir());
                    sb.AppendLine(e.Definition.Key + " = " + Texto(e.Caja)).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ruta));
            File.WriteAllText(ruta, sb.ToString());
        }

        internal static string Texto(object v) => v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v?.ToString() ?? "";

        static object Leer(string texto, Type tipo)
        {
            if (tipo == typeof(string)) return texto;
            if (tipo.IsEnum) return Enum.Parse(tipo, texto, true);
            return Convert.ChangeType(texto, tipo, CultureInfo.InvariantCulture);
        }
    }
}
