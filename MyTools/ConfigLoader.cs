/*
 * Loads a settings object of type T from the game's module folder by XML deserialization and keeps
 * it as a lazy singleton for each closed generic type. The first read of Instance picks the module
 * folder name, builds the path and runs the private constructor, which deserializes through
 * getConfig. Load errors are shown in a message box and rethrown, so _instance stays null and the
 * next access tries again.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using TaleWorlds.Library;

namespace MyTools
{
    public class ConfigLoader<T>
    {

        /// <summary>
        /// Static per closed type, so ConfigLoader&lt;A&gt; and ConfigLoader&lt;B&gt; each hold
        /// their own instance.
        /// </summary>
        private static ConfigLoader<T> _instance = null;
        public static ConfigLoader<T> Instance
        {
            get
            {
                if (_instance == null)
                {
                    try
                    {
                        string moduleName;
                        if (Utils.ModuleName != "")
                        {
                            moduleName = Utils.ModuleName;
                        }
                        else
                        {
                            // Falls back to the first namespace segment of T, minus a trailing
                            // Core; for example FooCore.Settings gives FooCore, then Foo.
                            moduleName = typeof(T).FullName.Split('.')[0];
                            if (moduleName.EndsWith("Core"))
                            {
                                moduleName = moduleName.Substring(0, moduleName.Length - 4);
                            }
                        } 
                        _instance = new ConfigLoader<T>(Path.Combine(BasePath.Name, "Modules", moduleName, "ModuleData", "config.xml"));
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Failed to load config, due to: " + e.Message);
                        throw e;
                    }                    
                }
                return _instance;
            }
        }
        private ConfigLoader(string filePath)
        {
            FilePath = filePath;  
            this.Config = this.getConfig<T>(filePath);
        }
        public T Config
        {
            get;
            private set;
        }
        private TT getConfig<TT>(string filePath)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TT));
                using (StreamReader reader = new StreamReader(filePath))
                {
                    return (TT)serializer.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                // A failure here shows this box, then the catch in Instance shows its own box
                // before rethrowing again.
                MessageBox.Show(string.Format("Failed to load config for mod: {0}, {1}, due to: {2}", filePath, typeof(TT), e.Message));
                throw e;
            }
        }
        private static string FilePath = "";
    }
}
