// Stand-in for the game, which can't be had here: plain bodies of its own for the methods that the patches
// change, each keeping in a public field what it saw, so that the example and the tests can read it.
using System.Collections;
using PMath;
using Scenario;

namespace Common.Avatar
{
    public class AvatarSetting
    {
        public bool isHomeMesh() => false;
    }

    public class NodeInfo
    {
    }

    public class CollaboNodeManager
    {
        public uint evaluatedId;

        public void evalVis(uint actId) => evaluatedId = actId;

        public void evalNode(uint actressId, uint[] nodes) => evaluatedId = actressId;

        public void evalNode(uint actressId, NodeInfo node) => evaluatedId = actressId;
    }
}

namespace MsgPackTable
{
    // The stand-in's tables hold no special costume and no exercise costume.
    public class TableManager
    {
        public bool isEquipSpecialCostume(uint costumeId) => false;
    }

    public class Costume_BaseTableAccessorBase
    {
        public bool getIsEnableExercise(uint costumeId) => false;

        public bool getIsEnableExercise(string costumeName) => false;
    }
}

namespace PMath
{
    public static class CRC32
    {
        /// <summary>
        /// CRC-32 (reflected polynomial 0xEDB88320) of the UTF-8 bytes, from the start value, complemented.
        /// </summary>
        public static uint compute(string str, uint start)
        {
            uint crc = start;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(str))
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
            }
            return ~crc;
        }
    }
}

namespace Scenario
{
    public class ScrArg
    {
        public string Str;
    }
}

namespace Scenario.Home
{
    public class ScenarioPlayerHome
    {
        // Where the scene would hold the stage: static, since the alternate path goes through a new HomeStageCreator.
        public static string builtStage;
        public static uint stageKey;

        public IEnumerator createStage(ScrArg argStage, ScrArg argDress)
        {
            builtStage = argStage.Str;
            return createHomeStage(CRC32.compute(argStage.Str, uint.MaxValue));
        }

        // A coroutine, as in the engine: the body runs only when the caller iterates what createStage returns.
        protected IEnumerator createHomeStage(uint key)
        {
            stageKey = key;
            yield break;
        }
    }
}

namespace Scenario.MiniGame.ExperienceCenter
{
    public class DressView
    {
        private float hPitchRate_ = 2f;
        private float currentMinFov_;
        public uint focusId;

        public float minFov => currentMinFov_;

        public float height2Pitch(float h) => h * hPitchRate_;

        public void setFocusAvatar(uint actId)
        {
            focusId = actId;
            currentMinFov_ = 35f;
        }
    }
}

namespace Pages.Frame.HomeTop.CameraCtrl
{
    public class Top
    {
        public uint focusId;

        public void setFocusAvatar(uint actId) => focusId = actId;
    }
}
