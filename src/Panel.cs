/*
 * A yes or no dialog where either button hides the panel, and only Yes also advances the day
 * through Manager.
 */
using Godot;

public partial class Panel : Godot.Panel
{
[Export] public DayManager Manager;
    Button yes;
    Button no;
    

    public override void _Ready()
    {
       yes =  GetNode<Button>("Yes");
       no = GetNode<Button>("No");
       no.Pressed += OnNoPressed;
       yes.Pressed += OnYesPressed;

    }
    

    
    private void OnYesPressed() 
    {
        Visible = false;
        // Manager must be assigned in the inspector for this call.
        Manager.AdvanceDay();
    }
    private void OnNoPressed()
    {
        Visible = false;
    }
    public override void _Process(double delta)
    {
        
    }
}
