// The host's part: BepInEx creates the plug-in class Main and Unity calls its Awake. Then the game makes
// the calls that the patches change, and this prints what the game saw.
// Arguments, the game's side: [stage name] [character id] [height], by default home_1001 1001 1.5.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using AGA_Office;
using Common.Avatar;
using MsgPackTable;
using Pages.Frame.HomeTop.CameraCtrl;
using Scenario;
using Scenario.Home;
using Scenario.MiniGame.ExperienceCenter;

string stage = args.Length > 0 ? args[0] : "home_1001";
uint id = args.Length > 1 ? uint.Parse(args[1]) : 1001;
float height = args.Length > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : 1.5f;

var plugin = new Main();
typeof(Main).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);

// The engine runs the coroutine that createStage hands back.
IEnumerator stageRun = new ScenarioPlayerHome().createStage(new ScrArg { Str = stage }, new ScrArg());
while (stageRun.MoveNext()) { }
Console.WriteLine($"createStage built: {ScenarioPlayerHome.builtStage ?? "(did not run)"}; createHomeStage key: 0x{ScenarioPlayerHome.stageKey:X8}");

var nodes = new CollaboNodeManager();
nodes.evalVis(id);
Console.WriteLine($"CollaboNodeManager.evalVis saw: {nodes.evaluatedId}");
nodes.evalNode(id, new uint[0]);
Console.WriteLine($"CollaboNodeManager.evalNode(uint[]) saw: {nodes.evaluatedId}");
nodes.evalNode(id, new NodeInfo());
Console.WriteLine($"CollaboNodeManager.evalNode(NodeInfo) saw: {nodes.evaluatedId}");

var dress = new DressView();
dress.setFocusAvatar(id);
Console.WriteLine($"DressView.setFocusAvatar saw: {dress.focusId}; min fov: {dress.minFov}");
Console.WriteLine($"DressView.height2Pitch({height}): {dress.height2Pitch(height)}");

var top = new Top();
top.setFocusAvatar(id);
Console.WriteLine($"Top.setFocusAvatar saw: {top.focusId}");

var costumes = new Costume_BaseTableAccessorBase();
Console.WriteLine($"TableManager.isEquipSpecialCostume: {new TableManager().isEquipSpecialCostume(id)}");
Console.WriteLine($"getIsEnableExercise(uint): {costumes.getIsEnableExercise(id)}; getIsEnableExercise(string): {costumes.getIsEnableExercise(id.ToString())}");
