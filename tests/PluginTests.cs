/*
 * Tests for the plug-in's patches, which start it once and then check what the stub game methods
 * saw. The shared Started fixture moves into a fresh folder, runs Awake and keeps the config text
 * it wrote. Each test passes edited copies of that text to OConfig through Set, then calls the
 * patched stub methods and checks their public fields. The tests share one Started instance, and
 * Build resets the static fields of ScenarioPlayerHome.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using AGA_Office;
using BepInEx.Configuration;
using Common.Avatar;
using HarmonyLib;
using MsgPackTable;
using Pages.Frame.HomeTop.CameraCtrl;
using Scenario;
using Scenario.Home;
using Scenario.MiniGame.ExperienceCenter;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the plug-in once, as the example does, in a new folder that plays the game's root.
    /// </summary>
    public class Started
    {
        /// <summary>
        /// This is the unedited default text. Set always starts from it, so edits made by one test
        /// never carry over to the next.
        /// </summary>
        public readonly string ConfigText;

        public Started()
        {
            // BaseUnityPlugin puts its config under the current folder. An empty temp folder means
            // no old file exists, so Awake writes only defaults.
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            typeof(Main).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Main(), null);
            ConfigText = File.ReadAllText("BepInEx/config/colopl.alice.office.cfg");
        }
    }

    /// <summary>
    /// xUnit builds Started once for the whole collection, so Awake and its patching happen a
    /// single time.
    /// </summary>
    [CollectionDefinition("plug-in")]
    public class PluginCollection : ICollectionFixture<Started>
    {
    }

    [Collection("plug-in")]
    public class PluginTests
    {
        private readonly Started started;

        public PluginTests(Started started)
        {
            this.started = started;
        }

        /// <summary>
        /// Edits the config that Awake wrote as a user would, "key = value" for each change, and binds it.
        /// </summary>
        private void Set(params string[] edits)
        {
            string text = started.ConfigText;
            // The key is the part before " = ". The multiline anchors replace that key's whole
            // line, so "Custom = abc" turns "Custom = 3001" into "Custom = abc". An edit whose key
            // is absent leaves the text unchanged.
            foreach (string edit in edits)
                text = Regex.Replace(text, "^" + Regex.Escape(edit.Split(" = ")[0]) + " = .*$", edit, RegexOptions.Multiline);
            // The file exists, so ConfigFile parses it even with saveOnInit false.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            OConfig.InitializeConfig(new ConfigFile(path, false));
        }

        private static string Build(string stage)
        {
            // Both statics are reset so that a skipped createStage shows null and 0, not values
            // left by an earlier call.
            ScenarioPlayerHome.builtStage = null;
            ScenarioPlayerHome.stageKey = 0;
            // Runs the coroutine that createStage hands back, as the engine does.
            IEnumerator stageRun = new ScenarioPlayerHome().createStage(new ScrArg { Str = stage }, new ScrArg());
            // createHomeStage runs only while it is iterated. Without this loop, stageKey would
            // stay 0.
            while (stageRun.MoveNext()) { }
            return ScenarioPlayerHome.builtStage;
        }

        [Fact]
        public void Awake_writes_default_config_and_patches_the_game()
        {
            foreach (string entry in new[] { "!SetOffice = Default", "Custom = 3001", "EnableFullsizeCollabs = true", "EnableUltraZoom = true" })
                Assert.Matches("(?m)^" + Regex.Escape(entry) + "$", started.ConfigText);
            // Patching happened only once, in the fixture, so this count does not grow across
            // tests.
            Assert.Equal(11, Harmony.GetAllPatchedMethods().Count());
        }

        [Fact]
        public void Named_office_replaces_the_stage()
        {
            Set("!SetOffice = Kotatsu");
            Assert.Equal("home_1028", Build("home_1001"));
        }

        [Theory]
        [InlineData("Default", "3001", "home_1001")]
        [InlineData("Custom", "1036", "home_1036")]
        [InlineData("Custom", "", "home_")]
        public void Office_choice_goes_to_the_original(string office, string custom, string built)
        {
            // In these rows the built stage is "home_" followed by the Custom value, even when
            // that value is empty.
            Set("!SetOffice = " + office, "Custom = " + custom);
            Assert.Equal(built, Build("home_1001"));
        }

        [Fact]
        public void Three_character_custom_code_skips_the_original()
        {
            Set("!SetOffice = Custom", "Custom = abc");
            // The patched path skips the stub createStage, so builtStage stays null, but
            // createHomeStage still receives the key.
            Assert.Null(Build("home_1001"));
            // CRC-32 of "home_abc"
            Assert.Equal(0xA7613BF6, ScenarioPlayerHome.stageKey);
        }

        [Theory]
        [InlineData("true", 0u)]
        [InlineData("false", 1234u)]
        public void Fullsize_decides_the_id_that_the_collab_nodes_see(string fullsize, uint id)
        {
            Set("EnableFullsizeCollabs = " + fullsize);
            var nodes = new CollaboNodeManager();
            nodes.evalVis(1234);
            Assert.Equal(id, nodes.evaluatedId);
            nodes.evalNode(1234, new uint[0]);
            Assert.Equal(id, nodes.evaluatedId);
            nodes.evalNode(1234, new NodeInfo());
            Assert.Equal(id, nodes.evaluatedId);
        }

        [Theory]
        [InlineData("true", 1.5f, 4.5f)]
        [InlineData("true", -1f, 0f)]
        [InlineData("false", 1.5f, 3f)]
        public void Fullsize_replaces_the_pitch(string fullsize, float h, float pitch)
        {
            Set("EnableFullsizeCollabs = " + fullsize);
            // Without the patch, the stub gives h * 2. With fullsize on, 1.5 gives 4.5 and -1
            // gives 0.
            Assert.Equal(pitch, new DressView().height2Pitch(h));
        }

        [Theory]
        [InlineData("true", 989238386u)]
        [InlineData("false", 1234u)]
        public void Ultra_zoom_decides_the_office_camera_id(string zoom, uint id)
        {
            Set("EnableUltraZoom = " + zoom);
            var top = new Top();
            top.setFocusAvatar(1234);
            Assert.Equal(id, top.focusId);
        }

        [Theory]
        [InlineData("true", "true", 0u, 20f)]
        [InlineData("false", "true", 1234u, 20f)]
        [InlineData("true", "false", 0u, 35f)]
        public void Each_switch_works_on_its_own_in_the_dressing_room(string fullsize, string zoom, uint id, float minFov)
        {
            Set("EnableFullsizeCollabs = " + fullsize, "EnableUltraZoom = " + zoom);
            var dress = new DressView();
            dress.setFocusAvatar(1234);
            Assert.Equal(id, dress.focusId);
            // Fullsize alone decides the id (0 when on), and ultra zoom alone lowers minFov from
            // 35 to 20.
            Assert.Equal(minFov, dress.minFov);
        }

        [Fact]
        public void Special_costume_and_exercise_are_unlocked()
        {
            // Set is called with no edits so the values read come from the defaults, not from an
            // earlier test.
            Set();
            var costumes = new Costume_BaseTableAccessorBase();
            // Each of these stubs returns false, so true here can only come from the patches.
            Assert.True(new TableManager().isEquipSpecialCostume(1234));
            Assert.True(costumes.getIsEnableExercise(1234));
            Assert.True(costumes.getIsEnableExercise("1234"));
        }
    }
}
