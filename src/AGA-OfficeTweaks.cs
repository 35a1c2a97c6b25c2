/*
 * Loads a plugin that binds four user settings and then patches game methods through Harmony so
 * they read those settings on every call. The office choice is mapped to a stage name that
 * createStage_Patch writes into the stage argument, or for a three-character custom code it
 * replaces the stage coroutine with one built by HomeStageCreator. The fullsize switch zeroes
 * actor ids passed to collab and dressing-room methods and replaces the height-to-pitch curve,
 * while the ultra zoom switch lowers the dressing-room minimum field of view and rewrites the id
 * given to the home camera. The special-costume and exercise checks are forced true whatever the
 * settings say.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Avatar;

using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using PMath;
using Scenario;
using HarmonyLib;
using MsgPackTable;
using Scenario.Home;
using Scenario.MiniGame.ExperienceCenter;
using Pages.Frame.HomeTop.CameraCtrl;
using System.Runtime.ExceptionServices;

namespace AGA_Office
{
    [BepInPlugin(ID, NAME, VERSION)]
    public class Main : BaseUnityPlugin
    {
        /// <summary>
        /// Used both as the plugin identifier and as the Harmony instance id, so every patch below
        /// is registered under this name.
        /// </summary>
        const string ID = "colopl.alice.office";
        const string NAME = "AGA Office Tweaks";
        const string VERSION = "1.0";

        internal void Awake()
        {
            // Must come before PatchAll: the conditional patches read OConfig entries on each
            // call, and those entries stay null until this binds them.
            OConfig.InitializeConfig(Config);

            var harmony = new Harmony(ID);
            // PatchAll applies every HarmonyPatch-attributed class in this assembly, so adding a
            // patch class here is enough to activate it.
            harmony.PatchAll();
        }
    }

    /*
                                                                                                  
      ,ad8888ba,                     88                            888888888888                   
     d8"'    `"8b                    88                                 88                        
    d8'                              88                                 88                        
    88             88       88  ,adPPYb,88  ,adPPYba,  88,dPYba,,adPYba,  88   ,adPPYYba,  8b,dPPYba,
    88             88       88 a8"    `Y88 a8P_____88  88P'   "88"    "8a 88   ""     `Y8  88P'   "Y8
    Y8,            88       88 8b       88 8PP"""""""  88      88      88 88   ,adPPPPP88  88        
     Y8a.    .a8P "8a,   ,a88 "8a,   ,d88 "8b,   ,aa  88      88      88 88   88,    ,88  88        
      `"Y8888Y"'   `"YbbdP'Y8  `"8bbdP"Y8  `"Ybbd8"'  88      88      88 88   `"8bbdP"Y8  88        
                                                                                                 

    */

    internal static class OConfig
    {
        /// <summary>
        /// Kept so the bound entries' ConfigFile stays reachable after initialization.
        /// </summary>
        public static ConfigFile config;

        private static ConfigEntry<string> setHomeStage;
        private static ConfigEntry<string> customHomeStage;
        private static ConfigEntry<bool> enableFullsize;
        private static ConfigEntry<bool> enableUltraZoom;

        public static void InitializeConfig(ConfigFile currConfig)
        {
            config = currConfig;
            
            // The AcceptableValueList limits the setting to these names, each of which
            // SetHomeStage maps to a stage name or to the "custom" or "default" markers.
            setHomeStage = config.Bind<string>("Custom Office", "!SetOffice", "Default", new ConfigDescription("Select office", new AcceptableValueList<string>("Default", "Gym", "Anniversary", "Kotatsu", "Outdoor Valentine", "Outdoor Cat Day", "Steampunk", "Pool", "Strike Witches Outdoor", "Nodoka Reverse", "Podium", "Miku Podium", "Custom")));
            // Stored as free text with no range check; createStage_Patch prefixes it with "home_"
            // and uses its length to choose how the stage is built.
            customHomeStage = config.Bind<string>("Custom Office", "Custom", "3001", new ConfigDescription("Custom office code\nAcceptable values: 1001-1089 and upwards, 2001, 3001\nExamples:\nGym: 3001\nAnniversary: 1036\nKotatsu: 1028"));
            enableFullsize = config.Bind<bool>("Fullsize Collab Characters", "EnableFullsizeCollabs", true, new ConfigDescription("Fullsize collab characters (FAG, SOL) in office and dressing room"));
            enableUltraZoom = config.Bind<bool>("Ultra Zoom", "EnableUltraZoom", true, new ConfigDescription("Ultra zoom camera in office and dressing room for all characters"));
        }

        /// <summary>
        /// Turns the display name into the value createStage_Patch consumes: a full "home_" stage
        /// name for presets, "custom" to use CustomHomeStage, or "default" to leave the game's
        /// choice alone. For example, "Kotatsu" returns "home_1028".
        /// </summary>
        public static string SetHomeStage() {
            switch (setHomeStage.Value)
            {
                case "Gym":
                    return "home_3001";
                case "Anniversary":
                    return "home_1036";
                case "Kotatsu":
                    return "home_1028";
                case "Outdoor Valentine":
                    return "home_3103";
                case "Outdoor Cat Day":
                    return "home_3104";
                case "Steampunk":
                    return "home_1081";
                case "Pool":
                    return "home_3201";
                case "Strike Witches Outdoor":
                    return "home_3108";
                case "Nodoka Reverse":
                    return "home_1089";
                case "Podium":
                    return "home_3301";
                case "Miku Podium":
                    return "home_3302";
                case "Custom":
                    return "custom";
                // Any value outside the switch falls back to "default", which createStage_Patch
                // treats as no override.
                default:
                    return "default";
            }
        }
        
        public static string CustomHomeStage() {
            return customHomeStage.Value;
        }

        public static bool EnableFullsize()
        {
            return enableFullsize.Value;
        }

        public static bool EnableUltraZoom()
        {
            return enableUltraZoom.Value;
        }
    }

    /*
                                                                                              
      ,ad8888ba,                                               ad88888ba                                     
     d8"'    `"8b                                             d8"     "8b                                     
    d8'                                                       Y8,                                             
    88             8b,dPPYba,    ,adPPYba,  ,adPPYYba,        `Y8aaaaa,      ,adPPYba,   8b,dPPYba,  ,adPPYYba,
    88             88P'   `"8a  a8P_____88  ""     `Y8          `"""""8b,   a8"     "8a  88P'   "Y8  ""     `Y8
    Y8,            88       88  8PP"""""""  ,adPPPPP88                `8b   8b       d8  88          ,adPPPPP88
     Y8a.    .a8P  88       88  "8b,   ,aa  88,    ,88          Y8a     a8P  "8a,   ,a8"  88          88,    ,88
      `"Y8888Y"'   88       88   `"Ybbd8"'  `"8bbdP"Y8           "Y88888P"    `"YbbdP"'   88          `"8bbdP"Y8
                                                                                              
    */

    [HarmonyPatch(typeof(AvatarSetting), "isHomeMesh")]
    public class isHomeMesh_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
        }
    }

    [HarmonyPatch(typeof(TableManager), "isEquipSpecialCostume")]
    public class WeddingFix
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
            // Unconditional: the game's special-costume check always reports true, ignoring the
            // original result and the config.
            __result = true;
        }
    }

    [HarmonyPatch(typeof(CollaboNodeManager), "evalVis")]
    public class evalVis_Patch
    {
        /// <summary>
        /// A prefix taking the parameter by ref replaces the argument before the original runs, so
        /// the original sees actId 0 whenever fullsize is on.
        /// </summary>
        [HarmonyPrefix]
        public static void Prefix(ref uint actId)
        {
            if (OConfig.EnableFullsize())
            {
                actId = 0;
            }
        }
    }

    /// <summary>
    /// evalNode has two overloads; the Type array picks the (uint, uint[]) one, and evalNode2_Patch
    /// covers the NodeInfo overload in the same way.
    /// </summary>
    [HarmonyPatch(typeof(CollaboNodeManager), "evalNode", new Type[] { typeof(uint), typeof(uint[]) })]
    public class evalNode_Patch
    {
        [HarmonyPrefix]
        public static void Prefix(ref uint actressId)
        {
            if (OConfig.EnableFullsize())
            {
                actressId = 0;
            }
        }
    }

    [HarmonyPatch(typeof(CollaboNodeManager), "evalNode", new Type[] { typeof(uint), typeof(NodeInfo) })]
    public class evalNode2_Patch
    {
        [HarmonyPrefix]
        public static void Prefix(ref uint actressId)
        {
            if (OConfig.EnableFullsize())
            {
                actressId = 0;
            }
        }
    }

    [HarmonyPatch(typeof(DressView), "height2Pitch")]
    public class height2Pitch_Patch
    {
        /// <summary>
        /// The three-underscore parameter is Harmony's injection of the private field hPitchRate_
        /// from the DressView instance.
        /// </summary>
        [HarmonyPrefix]
        public static bool Prefix(float h, ref float __result, float ___hPitchRate_)
        {
            if (OConfig.EnableFullsize())
            {
                // Non-negative heights follow a square curve and negative ones clamp to 0; with h
                // = 2 and a rate of 0.5 the pitch is 2 * 2 * 0.5 = 2.
                __result = h >= 0f ? h * h * ___hPitchRate_ : 0f;
                // Returning false skips the original method, so __result set here is what the
                // caller receives; returning true leaves the game's own calculation in place.
                return false;
            }
            else
                return true;
        }
    }

    [HarmonyPatch(typeof(DressView), "setFocusAvatar")]
    public class DressView_setFocusAvatar_Patch
    {
        [HarmonyPrefix]
        public static void Prefix(ref uint actId)
        {
            if (OConfig.EnableFullsize())
            {
                actId = 0;
            }
        }
    }

    // note: we have to postfix this, otherwise it'll be lost
    [HarmonyPatch(typeof(DressView), "setFocusAvatar")]
    public class DressView_setFocusAvatar_Patch_Postfix
    {
        [HarmonyPostfix]
        public static void Postfix(ref float ___currentMinFov_)
        {
            if (OConfig.EnableUltraZoom())
            {
                // Writes the private currentMinFov_ field only after the original has finished, so
                // this value is what remains when ultra zoom is on.
                ___currentMinFov_ = 20f;
            }
        }
    }

    [HarmonyPatch(typeof(global::Pages.Frame.HomeTop.CameraCtrl.Top), "setFocusAvatar")]
    public class Top_setFocusAvatar_Patch
    {
        [HarmonyPrefix]
        public static void Prefix(ref uint actId)
        {
            if (OConfig.EnableUltraZoom())
            {
                // Whichever avatar was requested, the original receives this fixed id while ultra
                // zoom is on.
                actId = 989238386;
            }
        }
    }

    /*
                                                                                                                          
      ,ad8888ba,                                                                  88                                  
     d8"'    `"8b                                    ,d                           88                                  
    d8'                                              88                           88                                  
    88             8b,dPPYba,   ,adPPYba,   ,adPPYb,88   ,adPPYba,  8b,dPPYba,  88  8b,dPPYba,   ,adPPYba,  ,adPPYba,  
    88             88P'    "8a a8P_____88  a8"    `Y88  a8P_____88  88P'   "Y8  88  88P'   `"8a a8P_____88 a8"     ""  
    Y8,            88       88 8PP"""""""  8b       88  8PP"""""""  88          88  88       88 8PP"""""""  8b          
     Y8a.    .a8P  88       88 "8b,   ,aa  "8a,   ,d88  "8b,   ,aa  88          88  88       88 "8b,   ,aa  "8a,   ,aa  
      `"Y8888Y"'   88       88  `"Ybbd8"'   `"8bbdP"Y8   `"Ybbd8"'  88          88  88       88  `"Ybbd8"'   `"Ybbd8"'  
                                                                                                                          
    */

    [HarmonyPatch(typeof(ScenarioPlayerHome), "createStage", new Type[] { typeof(ScrArg), typeof(ScrArg) })]
    public class createStage_Patch
    {
        [HarmonyPrefix]
        public static bool Prefix(ref ScrArg argStage, ref ScrArg argDress, ref IEnumerator __result)
        {
            // Both values are read on every stage creation, so config changes take effect the next
            // time a stage is built.
            string officeChoice = OConfig.SetHomeStage();
            string customCode = OConfig.CustomHomeStage();

            // With "default" nothing is touched and the original runs with the game's own stage
            // argument.
            if (officeChoice != "default")
            {
                if (officeChoice == "custom")
                {
                    // The stage name is rewritten before the length test, so when the code isn't
                    // three characters long the original still runs with it; for example, "1036"
                    // becomes "home_1036" and goes to the game's method.
                    argStage.Str = "home_" + customCode;

                    // A three-character code such as "200" becomes "home_200" and skips the
                    // original entirely, being built by HomeStageCreator instead.
                    if (customCode.Length == 3)
                    {
                        // The caller runs this coroutine in place of the original's.
                        __result = new HomeStageCreator().createStageAlt(argStage);
                        // Returning false stops the original from running, leaving only the
                        // coroutine assigned to __result.
                        return false;
                    }
                }
                else
                {
                    // A preset already holds a full stage name such as "home_3001", so it is
                    // assigned as is and the original method builds it.
                    argStage.Str = officeChoice;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Derives from ScenarioPlayerHome so createHomeStage can be called on it directly.
    /// </summary>
    public class HomeStageCreator : ScenarioPlayerHome
    {
        public IEnumerator createStageAlt(ScrArg arg)
        {
            // Runs on a freshly constructed instance, not the one the patched call was made on,
            // and identifies the stage by the CRC32.compute value of its full name with an initial
            // value of uint.MaxValue.
            return createHomeStage(CRC32.compute(arg.Str, uint.MaxValue));
        }
    }

    /*
                                                                                 
      ad88888ba                                                                  
     d8"     "8b                                                       ,d        
     Y8,                                                               88        
     `Y8aaaaa,     8b,dPPYba,  ,adPPYba, ,adPPYYba,  8b,dPPYba,  ,adPPYb,88  ,adPPYba, 
       `"""""8b,   88P'   `"8a I8[    "" ""     `Y8  88P'   `"8a a8"    `Y88 a8"     "8a
             `8b   88       88  `"Y8ba,  ,adPPPPP88  88       88 8b       88 8b       d8
     Y8a     a8P   88       88 aa    ]8I 88,    ,88  88       88 "8a,   ,d88 "8a,   ,a8"
      "Y88888P"    88       88 `"YbbdP"' `"8bbdP"Y8  88       88  `"8bbdP"Y8  `"YbbdP"' 
                                                                                 
    */

    [HarmonyPatch(typeof(Costume_BaseTableAccessorBase), "getIsEnableExercise", new Type[] { typeof(uint) })]
    public class NoLimitExercizePatch1
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
            // Unconditional, like the string overload below: the exercise check always reports
            // true for any uint costume id.
            __result = true;
        }
    }

    [HarmonyPatch(typeof(Costume_BaseTableAccessorBase), "getIsEnableExercise", new Type[] { typeof(string) })]
    public class NoLimitExercizePatch2
    {
        [HarmonyPostfix]
        public static void Postfix(ref bool __result)
        {
            // Covers the string overload separately, since each Harmony patch binds to the single
            // overload named by its Type array.
            __result = true;
        }
    }
}
