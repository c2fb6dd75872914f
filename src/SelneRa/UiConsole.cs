using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// The in-game debug console: handlers register under a base command, Execute runs a typed line
	/// ("energy add 5" calls the "energy" handler with { "add", "5" }) and WriteLine prints output.
	/// </summary>
	public static class UiConsole
	{
		private static readonly Dictionary<string, IConsole> mHandlers = new Dictionary<string, IConsole>(StringComparer.OrdinalIgnoreCase);
		private static readonly List<string> mLines = new List<string>();
		private const int MAX_LINES = 200;

		private const string VIEW_PATH = "console.unity3d/Panel - Console";
		private static bool mEnableConsole = false;
		private static GameObject mView = null;

		/// <summary>
		/// Set by the settings panel to show the console: its view, with the command handlers, opens over
		/// the other panels.
		/// </summary>
		public static bool pEnableConsole
		{
			get { return mEnableConsole; }
			set
			{
				mEnableConsole = value;
				if (mEnableConsole && mView == null)
				{
					ResourceManager.Load(VIEW_PATH, OnViewLoaded, ResourceManager.ResourceType.Object);
				}
			}
		}

		private static void OnViewLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
		{
			if (inEvent == ResourceEvent.COMPLETE && mView == null && Singleton<GuiManager>.Instance != null)
			{
				mView = (GameObject)UnityEngine.Object.Instantiate((GameObject)inObject, Singleton<GuiManager>.Instance._OverlayPanels, false);
				mView.name = "Panel - Console";
			}
			else if (inEvent == ResourceEvent.ERROR)
			{
				Debug.LogError("UiConsole : the console view failed to load from " + inURL);
			}
		}

		public static List<string> pLines
		{
			get { return mLines; }
		}

		public static void Register(string inBaseCommand, IConsole inHandler)
		{
			if (string.IsNullOrEmpty(inBaseCommand) || inHandler == null)
			{
				return;
			}
			mHandlers[inBaseCommand] = inHandler;
		}

		public static void WriteLine(string inText)
		{
			mLines.Add(inText);
			if (mLines.Count > MAX_LINES)
			{
				mLines.RemoveAt(0);
			}
			Debug.Log("[Console] " + inText);
		}

		/// <summary>
		/// "help" lists the commands, "help name" asks that handler for help. Returns what the handler
		/// returned, or false for an unknown command.
		/// </summary>
		public static bool Execute(string inCommandLine)
		{
			if (string.IsNullOrEmpty(inCommandLine))
			{
				return false;
			}

			string[] tokens = inCommandLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (tokens.Length == 0)
			{
				return false;
			}

			string baseCommand = tokens[0];
			string[] args = new string[tokens.Length - 1];
			Array.Copy(tokens, 1, args, 0, args.Length);

			IConsole handler;
			if (string.Equals(baseCommand, "help", StringComparison.OrdinalIgnoreCase))
			{
				if (args.Length > 0 && mHandlers.TryGetValue(args[0], out handler))
				{
					handler.OnHelp();
				}
				else
				{
					WriteLine("Commands: " + string.Join(", ", new List<string>(mHandlers.Keys).ToArray()));
				}
				return true;
			}

			if (!mHandlers.TryGetValue(baseCommand, out handler))
			{
				WriteLine("Unknown command : " + baseCommand);
				return false;
			}

			if (args.Length == 0)
			{
				handler.OnHelp();
				return false;
			}

			return handler.OnExecute(args, baseCommand);
		}
	}
}
