/*
 * On Day1 only, a body in the Player group entering this area switches off every Light2D in
 * LightGroup and then switches on this node's own PointLight2D children.
 */
using Godot;

public partial class NewLight : Area2D
{
    [Export] private DayManager Manager;
    /// <summary>
    /// Can be set per instance in the inspector to target a different set of lamps.
    /// </summary>
    [Export] private string LightGroup = "lights_main";

    

    public override void _Ready()
    {
       BodyEntered += UpdateLights;
    }

    public void UpdateLights(Node2D body)
    {
        if(Manager.CurrentDay == DayManager.GameDay.Day1)
        {
        if (body.IsInGroup("Player")) // проверяем тег игрока
        {
            GD.Print("Игрок вошёл в зону!");

            // Выключаем все лампы
            var lights = GetTree().GetNodesInGroup(LightGroup);
            foreach (Node node in lights)
            {
                // Nodes in the group that are not Light2D are skipped.
                if (node is Light2D lamp)
                {
                    lamp.Enabled = false;
                }
            }

            // Включаем свои встроенные лампы
            foreach (Node child in GetChildren())
            {
                // Only direct children are checked. These run after the group pass, so the area's
                // own lamps stay on even if they are also in LightGroup.
                if (child is PointLight2D light)
                {
                    light.Enabled = true;
                }
            }
        }
        }
    }
    public override void _Process(double delta)
    {
        
    }
}
