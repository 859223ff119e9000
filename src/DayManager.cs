/*
 * Tracks the game day, advancing it on request and emitting DayChanged with the zero-based day
 * index; on reaching Day2 it turns off each Light2D in the configured group.
 */
using Godot;

public partial class DayManager : Node2D
{
	public enum GameDay { Day1, Day2, Day3, Day4 }
	
	[Export] 
	private string LightGroup = "lights_main";
	
	[Export] 
	public GameDay CurrentDay { get; private set; } = GameDay.Day4;


	[Signal]
	public delegate void DayChangedEventHandler(int dayIndex);

	private void GetScenePlay()
	{
		GetTree().ChangeSceneToFile("res://main_menu.tscn");
	}

	public void AdvanceDay()
	{
		if (CurrentDay < GameDay.Day4)
		{
			CurrentDay++;
			EmitSignal(SignalName.DayChanged, (int)CurrentDay);
			// The log is one-based: Day2, index 1, prints 2.
			GD.Print($"Наступил день: {(int)CurrentDay + 1}");
		}
		else
		{
			GD.Print("Это последний день!");
		}
		if (CurrentDay == GameDay.Day2)
		{
			var lights = GetTree().GetNodesInGroup(LightGroup);
			foreach (var node in lights)
			{
				if (node is Light2D light)
				{
					light.Enabled = false;
				}
			}
		}

	}
}
