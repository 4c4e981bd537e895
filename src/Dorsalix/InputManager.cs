/*
 * Keeps one list of connected gamepads that mixes XNA XInput pads and DirectInput pads, and gives
 * callers a single position in that list for reading state, names and button mappings. init reads
 * a config file: with DirectInput enabled it lists both kinds and loads per-controller mappings,
 * otherwise it lists XInput pads only. Until init or rebuildDevices fills the shared static list,
 * every query finds no device. getPadState turns each entry into a DorsalixPadState and passes the
 * mapping only for DirectInput pads.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Soopah.Xna.Input;
using EasyConfig;

namespace Dorsalix
{
    public static class InputManager
    {
        /// <summary>
        /// Tells getPadState and getDeviceName which API to query for an entry.
        /// </summary>
        public enum ConnectedDevice
        {
            XInput = 0,
            DirectInput = 1,
        }

        /// <summary>
        /// One entry in mDevices. deviceID is the pad's XInput slot or DirectInput index, not its
        /// position in mDevices. The mapping starts as a new default InputMapping, and getPadState
        /// reads it only for DirectInput entries.
        /// </summary>
        private class DeviceDetails
        {
            public ConnectedDevice deviceType;
            public int deviceID;
            public InputMapping inputMap;

            public DeviceDetails(ConnectedDevice type, int id)
            {
                deviceType = type;
                deviceID = id;
                inputMap = new InputMapping();
            }

            public void setMap(InputMapping map)
            {
                inputMap = map;
            }
        }

        /// <summary>
        /// Device ids taken by the public methods are positions in this list, so they change
        /// whenever rebuildDevices clears and refills it.
        /// </summary>
        private static List<DeviceDetails> mDevices = new List<DeviceDetails>();

        /// <summary>
        /// Reads InputSettings/UseDirectInput from the config file that FileFinder locates. When it
        /// is true, every listed device gets a mapping: position 0, and any position without its
        /// own ControllerN section, use the Controller0 mapping. When it is false, only XInput pads
        /// are listed and no mapping section is read.
        /// </summary>
        public static void init(string configFile)
        {
            ConfigFile config = new ConfigFile(FileFinder.getFullPathTo(configFile));
            bool useDirectInput = config.SettingGroups["InputSettings"].Settings["UseDirectInput"].GetValueAsBool();
            if (useDirectInput)
            {
                rebuildDevices(false);

                // The same instance goes to every device that lacks its own section, so editing it
                // through getMapping changes all of those devices at once.
                InputMapping defaultMap = loadMapping(config, "Controller0");
                for (int i = 0; i < mDevices.Count; i++)
                {
                    InputMapping map = defaultMap;
                    // i counts list positions, XInput pads included. With one XInput pad and one
                    // DirectInput pad, the DirectInput pad is position 1 and reads Controller1 if
                    // that section exists, else Controller0.
                    if (i > 0 && config.SettingGroups.ContainsKey("Controller" + i.ToString()))
                    {
                        map = loadMapping(config, "Controller" + i.ToString());
                    }
                    setMapping(i, map);
                }
                return;
            }

            rebuildDevices();
        }

        /// <summary>
        /// Example: XInput pads in slots 0 and 2 plus two DirectInput pads give the list XInput 0,
        /// XInput 2, DirectInput 0, DirectInput 1, and a return value of 4. Mappings set earlier
        /// are discarded with the old entries.
        /// </summary>
        public static int rebuildDevices(bool forceXInput)
        {
            mDevices.Clear();

            // XNA offers four XInput slots, PlayerIndex One to Four.
            for (int i = 0; i < 4; i++)
            {
                if (GamePad.GetState(_intToPlayerIndex(i)).IsConnected)
                {
                    mDevices.Add(new DeviceDetails(ConnectedDevice.XInput, i));
                }
            }

            if (!forceXInput)
            {
                DirectInputGamepad.ReloadGamepads();
                // Every DirectInput pad is added after the XInput pads, with its own index.
                for (int i = 0; i < DirectInputGamepad.Gamepads.Count; i++)
                {
                    mDevices.Add(new DeviceDetails(ConnectedDevice.DirectInput, i));
                }
            }

            return mDevices.Count;
        }

        /// <summary>
        /// The parameterless form lists XInput pads only.
        /// </summary>
        public static int rebuildDevices()
        {
            return rebuildDevices(true);
        }

        /// <summary>
        /// The PlayerIndex becomes a list position, not an XInput slot: with pads only in slots 0
        /// and 2, PlayerIndex.Two reads the pad in slot 2.
        /// </summary>
        public static DorsalixPadState getPadState(PlayerIndex p)
        {
            return getPadState(_playerIndexToInt(p), GamePadDeadZone.Circular);
        }

        public static DorsalixPadState getPadState(PlayerIndex p, GamePadDeadZone deadMode)
        {
            return getPadState(_playerIndexToInt(p), deadMode);
        }

        public static DorsalixPadState getPadState(int deviceID)
        {
            return getPadState(deviceID, GamePadDeadZone.Circular);
        }

        public static DorsalixPadState getPadState(int deviceID, GamePadDeadZone deadMode)
        {
            // An id past the end of the list, including any id while the list is empty, yields the
            // type's default value rather than an error.
            if (deviceID < 0 || deviceID >= mDevices.Count)
                return default(DorsalixPadState);

            DeviceDetails details = mDevices[deviceID];
            if (details.deviceType == ConnectedDevice.XInput)
            {
                // XInput pads are read through XNA with the requested dead zone, and the entry's
                // mapping is not used.
                return new DorsalixPadState(GamePad.GetState(_intToPlayerIndex(details.deviceID), deadMode));
            }

            DirectInputGamepad pad = DirectInputGamepad.Gamepads[details.deviceID];
            // DirectInput pads are translated through the entry's mapping together with the
            // dead-zone mode.
            return new DorsalixPadState(pad, details.inputMap, deadMode);
        }

        /// <summary>
        /// Out-of-range ids are ignored.
        /// </summary>
        public static void setMapping(int deviceID, InputMapping map)
        {
            if (deviceID >= 0 && deviceID < mDevices.Count)
            {
                mDevices[deviceID].setMap(map);
            }
        }

        /// <summary>
        /// Gives every current device the same mapping instance. Devices added by a later
        /// rebuildDevices start with a fresh default mapping instead.
        /// </summary>
        public static void setMapping(InputMapping map)
        {
            for (int i = 0; i < mDevices.Count; i++)
            {
                mDevices[i].setMap(map);
            }
        }

        /// <summary>
        /// Returns the stored instance itself, so edits to it affect later getPadState calls;
        /// returns null for an out-of-range id.
        /// </summary>
        public static InputMapping getMapping(int deviceID)
        {
            if (deviceID >= 0 && deviceID < mDevices.Count)
            {
                return mDevices[deviceID].inputMap;
            }
            return null;
        }

        public static int DeviceCount
        {
            get { return mDevices.Count; }
        }

        public static string getDeviceName(PlayerIndex p)
        {
            return getDeviceName(_playerIndexToInt(p));
        }

        public static string getDeviceName(int deviceID)
        {
            if (deviceID >= 0 && deviceID < mDevices.Count)
            {
                // The device's own id is its XInput slot or its DirectInput index.
                if (mDevices[deviceID].deviceType == ConnectedDevice.XInput)
                {
                    return GamePad.GetCapabilities(_intToPlayerIndex(mDevices[deviceID].deviceID)).GamePadType.ToString();
                }
                return DirectInputGamepad.Gamepads[mDevices[deviceID].deviceID].ProductName;
            }
            return "No Controller Found";
        }

        /// <summary>
        /// Values outside 0 to 3 fall back to PlayerIndex.One.
        /// </summary>
        public static PlayerIndex _intToPlayerIndex(int i)
        {
            switch (i)
            {
                case 0:
                    return PlayerIndex.One;
                case 1:
                    return PlayerIndex.Two;
                case 2:
                    return PlayerIndex.Three;
                case 3:
                    return PlayerIndex.Four;
                default:
                    return PlayerIndex.One;
            }
        }

        /// <summary>
        /// Any other value falls back to 0.
        /// </summary>
        public static int _playerIndexToInt(PlayerIndex p)
        {
            if (p == PlayerIndex.One)
                return 0;
            if (p == PlayerIndex.Two)
                return 1;
            if (p == PlayerIndex.Three)
                return 2;
            if (p == PlayerIndex.Four)
                return 3;
            return 0;
        }

        /// <summary>
        /// Builds a fresh mapping from one config section. All seventeen keys are read without a
        /// presence check: ThumbstickType, four invert flags and twelve buttons, both triggers
        /// included. Example: A = 1 in the config stores button 0 for Buttons.A.
        /// </summary>
        private static InputMapping loadMapping(ConfigFile cf, string sectionName)
        {
            InputMapping map = new InputMapping();
            map.ThumbStickMode = cf.SettingGroups[sectionName].Settings["ThumbstickType"].GetValueAsInt();
            map.InvertLeftX = cf.SettingGroups[sectionName].Settings["InvertLeftX"].GetValueAsBool();
            map.InvertLeftY = cf.SettingGroups[sectionName].Settings["InvertLeftY"].GetValueAsBool();
            map.InvertRightX = cf.SettingGroups[sectionName].Settings["InvertRightX"].GetValueAsBool();
            map.InvertRightY = cf.SettingGroups[sectionName].Settings["InvertRightY"].GetValueAsBool();

            // config files number buttons from 1, DirectInput from 0.
            map.Map[Buttons.A] = cf.SettingGroups[sectionName].Settings["A"].GetValueAsInt() - 1;
            map.Map[Buttons.B] = cf.SettingGroups[sectionName].Settings["B"].GetValueAsInt() - 1;
            map.Map[Buttons.X] = cf.SettingGroups[sectionName].Settings["X"].GetValueAsInt() - 1;
            map.Map[Buttons.Y] = cf.SettingGroups[sectionName].Settings["Y"].GetValueAsInt() - 1;
            map.Map[Buttons.LeftShoulder] = cf.SettingGroups[sectionName].Settings["LB"].GetValueAsInt() - 1;
            map.Map[Buttons.RightShoulder] = cf.SettingGroups[sectionName].Settings["RB"].GetValueAsInt() - 1;
            map.Map[Buttons.Back] = cf.SettingGroups[sectionName].Settings["Back"].GetValueAsInt() - 1;
            map.Map[Buttons.Start] = cf.SettingGroups[sectionName].Settings["Start"].GetValueAsInt() - 1;
            map.Map[Buttons.LeftStick] = cf.SettingGroups[sectionName].Settings["LeftClick"].GetValueAsInt() - 1;
            map.Map[Buttons.RightStick] = cf.SettingGroups[sectionName].Settings["RightClick"].GetValueAsInt() - 1;
            map.Map[Buttons.LeftTrigger] = cf.SettingGroups[sectionName].Settings["LeftTrigger"].GetValueAsInt() - 1;
            map.Map[Buttons.RightTrigger] = cf.SettingGroups[sectionName].Settings["RightTrigger"].GetValueAsInt() - 1;
            return map;
        }
    }
}
