/*
 * Reads standard input one line at a time and turns each line into an action on one scene: text
 * for an input field, a timed run of frames, a right-button drag, a scroll, or a call of a button
 * method. The scene's state is printed after every line. The first word chooses the action, and a
 * field name is matched before any command word. The loop ends at the end of input or after
 * Application.quitting fires.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

//the start: builds the scene, then types, clicks and runs the player loop as each line of standard input says
public static class Program
{
    public static void Main()
    {
        Scene scene = Scene.Build();
        bool quit = false;
        // The event is raised inside a frame or a button call, so the flag is only checked before
        // the next line is read.
        Application.quitting += () => quit = true;
        string line;
        while (!quit && (line = Console.ReadLine()) != null)
        {
            // The line is split at most once so field text keeps its spaces: "topic a b" gives the
            // field "topic" and the text "a b".
            string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            string rest = words.Length > 1 ? words[1] : "";
            if (scene.fields.TryGetValue(words[0], out var field))
            {
                field.text = rest;
            }
            else if (words[0] == "wait")
            {
                float seconds = float.Parse(rest);
                // "wait 0.05" runs frames at t = 0, 0.02 and 0.04, which is three frames, each
                // followed by a real sleep of fixedDeltaTime so MQTT messages can arrive in
                // between.
                for (float t = 0; t < seconds; t += Time.fixedDeltaTime)
                {
                    PlayerLoop.Frame();
                    Thread.Sleep(TimeSpan.FromSeconds(Time.fixedDeltaTime));
                }
            }
            else if (words[0] == "drag")
            {
                string[] numbers = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Input is cleared after each frame, so the press and the axes are read in one
                // frame and the release in the next; both numbers are required.
                Input.SetMouseButton(1, true);
                Input.SetAxis("Mouse X", float.Parse(numbers[0]));
                Input.SetAxis("Mouse Y", float.Parse(numbers[1]));
                PlayerLoop.Frame();
                Input.SetMouseButton(1, false);
                PlayerLoop.Frame();
            }
            else if (words[0] == "scroll")
            {
                Input.SetAxis("Mouse ScrollWheel", float.Parse(rest));
                PlayerLoop.Frame();
            }
            else
            {
                Click(scene, words[0]);
            }
            Console.WriteLine(scene);
        }
    }

    //the button bound to that public method; an exception is logged and the player goes on, as Unity does
    static void Click(Scene scene, string methodName)
    {
        // Searches the three behaviours in this order for a public parameterless method declared
        // by the behaviour's own class, so inherited methods such as ToString never match.
        var button = new MonoBehaviour[] { scene.inputControl, scene.mqttController, scene.exitHandler }
            .Select(b => (behaviour: b, method: b.GetType().GetMethod(methodName, Type.EmptyTypes)))
            .FirstOrDefault(b => b.method != null && b.method.DeclaringType == b.behaviour.GetType());
        if (button.method == null)
        {
            Console.WriteLine("no field or button named " + methodName);
            return;
        }
        try
        {
            button.method.Invoke(button.behaviour, null);
        }
        catch (TargetInvocationException e)
        {
            Debug.Log(e.InnerException);
        }
    }
}
