/*
 * Empty serializable settings class with only a parameterless constructor.
 */
using System;

namespace MyTools
{
    [Serializable]
    public class Config
    {
        public Config()
        {
        }
    }
}
