// The stand-in phone's launcher: starts Fentadex (with a fentadex:// link when one is given), prints the screen as
// text and works it from the terminal, one command a line.
using System;
using System.Linq;
using Android.OS;
using Fentadex.Launcher;

const string help = "commands: tap <text|id|n|notification n>, type <field|n> <text> (quote a field with spaces), pick <n>, drag <n> <n>, back, answer <button>, photo [path],\n  sleep, resume, broadcast <boot|registration|receive|action> [key=value ...], quit";
var actions = new System.Collections.Generic.Dictionary<string, string> { ["boot"] = Android.Content.Intent.ActionBootCompleted,
	["registration"] = "com.google.android.c2dm.intent.REGISTRATION", ["receive"] = "com.google.android.c2dm.intent.RECEIVE" };
MainLoop.Crashed += e => Console.WriteLine("!! the app crashed: " + e.Message);
var phone = Phone.Start(args.FirstOrDefault());
Console.WriteLine(phone.Settle());
Console.WriteLine(help);
string line;
while ((line = Console.ReadLine()) != null)
{
	var words = line.Trim().Split(' ', 2);
	var rest = words.Length > 1 ? words[1].Trim() : "";
	try
	{
		switch (words[0])
		{
			case "": continue;
			case "tap" when rest.StartsWith("notification "): phone.TapNotification(int.Parse(rest.Substring(13))); break;
			case "tap": phone.Tap(rest); break;
			case "type":
				var field = rest.StartsWith("\"") ? rest.Substring(1, rest.IndexOf('"', 1) - 1) : rest.Split(' ')[0];
				phone.Type(field, rest.Substring(Math.Min(rest.Length, field.Length + (rest.StartsWith("\"") ? 3 : 1))));
				break;
			case "pick": phone.Pick(int.Parse(rest.TrimStart('#'))); break;
			case "drag": var ends = rest.Replace("#", "").Split(' ', StringSplitOptions.RemoveEmptyEntries); phone.Drag(int.Parse(ends[0]), int.Parse(ends[1])); break;
			case "back": phone.Back(); break;
			case "answer": phone.Answer(rest); break;
			case "photo": phone.Photo(rest == "" ? null : rest); break;
			case "sleep": phone.Sleep(); Console.WriteLine("(the app is in the background)"); continue;
			case "resume": phone.Resume(); break;
			case "broadcast":
				var parts = rest.Split(' ', 2);
				// Extras: key=value pairs; a value runs on to the next key=.
				var extras = System.Text.RegularExpressions.Regex.Matches(parts.Length > 1 ? parts[1] : "", @"(\w+)=(.*?)(?=\s+\w+=|$)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
				phone.Broadcast(actions.TryGetValue(parts[0], out var action) ? action : parts[0], extras);
				break;
			case "quit": phone.Sleep(); return;
			default: Console.WriteLine(help); continue;
		}
	}
	catch (Exception e) { Console.WriteLine("!! " + e.Message); }
	Console.WriteLine(phone.Settle());
	// When the activity finishes, this launcher quits as well, whereas on Android the launcher
	// stays on screen once an app closes.
	if (phone.Activity.IsFinishing) { Console.WriteLine("(the app was closed)"); return; }
}
phone.Sleep();
