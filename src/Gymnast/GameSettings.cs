/*
 * Process-wide store of game options keyed by name, such as the chosen mode, with untyped values
 * that callers cast back. setSetting always replaces the whole entry for a name.
 */
using System;
using System.Collections.Generic;

namespace Gymnast
{
    static class GameSettings
    {
        #region nested classes
        public struct Setting
        {
            public Object setting;
            public bool savedToDisk;
        }
        #endregion

        private static Dictionary<string, Setting> mSettings = new Dictionary<string,Setting>();

        #region accessors

        #region getSetting
        /// <summary>
        /// A missing name gives a default Setting with a null value and savedToDisk false, so
        /// callers get null instead of an exception.
        /// </summary>
        public static Setting getSetting(string name)
        {
            if (mSettings.ContainsKey(name))
                return mSettings[name];
            else
                return new Setting();
        }
        #endregion

        #region setSetting
        public static void setSetting(string name, Object val)
        {
            setSetting(name, val, false);
        }
        /// <summary>
        /// saveToDisk is stored as a flag alongside the value.
        /// </summary>
        public static void setSetting(string name, Object val, bool saveToDisk)
        {
            Setting newSetting = new Setting();
            newSetting.setting = val;
            newSetting.savedToDisk = saveToDisk;
            mSettings[name] = newSetting;
        }
        #endregion

        #endregion
    }
}
