/*
 * Turns each input line into one action on the stage that Stage builds. wait runs whole 0.02 s
 * frames, press queues a key for the next frame, and click sends a message to an active object.
 * Any other line prints the usage.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds the stage, then reads commands until the input ends. After each line it prints what
/// played since the line before and one status line.
/// </summary>
public static class Program {

    const string Usage = "usage: wait SECONDS | press Space|Mouse0|Submit|Cancel | click OBJECT METHOD";

    public static void Main() {
        // A fixed seed repeats every UnityEngine.Random draw, so the same input prints the same
        // output.
        UnityEngine.Random.InitState(1);
        GameLogic logic = Stage.Build();
        Console.WriteLine(Usage);

        string line;
        while ((line = Console.ReadLine()) != null) {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float seconds;
            // wait 1.5 runs round(1.5 / 0.02) = 75 frames. The invariant culture needs a dot, so
            // 1,5 fails and prints the usage.
            if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) {
                Engine.Run(seconds);
            }
            else if (words.Length == 2 && words[0] == "press" && new[] { "Space", "Mouse0", "Submit", "Cancel" }.Contains(words[1])) {
                // The key is down only during the next frame, so a wait must follow before any
                // script sees it.
                Engine.Press(words[1]);
            }
            else if (words.Length == 3 && words[0] == "click" && GameObject.Find(words[1])) {
                // The message reaches each MonoBehaviour on the first active object of that name.
                // If none has the method, a Log line is played.
                GameObject.Find(words[1]).SendMessage(words[2]);
            }
            else {
                Console.WriteLine(Usage);
            }

            Engine.played.ForEach(played => Console.WriteLine("  " + played));
            Engine.played.Clear();
            Console.WriteLine(Status(logic));
        }
    }

    static string Status(GameLogic logic) {
        Player player = logic.currentPlayer;
        // One letter per tile, left to right, by enum order: Left L, Middle M, Right R, Blank _.
        string tiles = string.Concat(logic.GetComponent<LayerController>().gameLayer.transform.Cast<Transform>()
            .OrderBy(tile => tile.position.x).Select(tile => "LMR_"[(int)tile.GetComponent<GroundTile>().type]));
        // Find skips inactive objects, so only open ones are listed, each with its child count.
        string panels = string.Join(" ", new[] { "PanelMenu", "PanelResult", "WatchAdButton", "RewardsConfirmPanel", "ShareRewards" }
            .Select(GameObject.Find).Where(panel => panel).Select(panel => panel.name + "(" + panel.transform.childCount + ")"));
        return string.Format(CultureInfo.InvariantCulture,
            "t={0:0.00} {1} distance={2} score={3} fill={4:0.00} form={5}{6} jumps={7} y={8:0.00} tiles={9} open=[{10}]",
            Time.time, logic.GetPause() ? "paused" : "running", logic.UILabDistance.text, logic.score, logic.UIProgressBarImage.fillAmount,
            player.gameObject.name, player.gameObject.activeSelf ? "" : "(hidden)", player.jumpCount, player.transform.position.y, tiles, panels);
    }
}
