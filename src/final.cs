/*
 * Plays the RESET animation on the exported AnimationPlayer when a body enters this area while the
 * day is Day4.
 */
using Godot;

public partial class final : Area2D
{
    [Export] public DayManager Manager;
    [Export] private AnimationPlayer animationPlayer;
    
    public override void _Ready()
    {
        BodyEntered += finalscene;
        
    }

    private void finalscene(Node2D body)
    {
         // Any body that enters triggers this, since there is no player check.
         if (Manager.CurrentDay == DayManager.GameDay.Day4)
        {
                animationPlayer.Play("RESET");
        }
    }
    
    
    public override void _Process(double delta)
    {
    }
}
