using Godot;

public partial class Bed : StaticBody2D
{
	
	/// <summary>
	/// Only shows the panel, never hides it; the export must be assigned.
	/// </summary>
	[Export] public Panel panel;
	
	private Area2D _area;
	
	
		private bool _isPlayerNearby = false; // Флаг, что игрок рядом

	public override void _Ready()
	{
		
		
		// Needs a child named Area2D; GetNode throws if it is missing.
		_area = GetNode<Area2D>("Area2D");

		
		_area.BodyEntered += OnAreaBodyEntered;
		_area.BodyExited += OnAreaBodyExited;
	}
	
	public void OnAreaBodyExited(Node2D body)
{
	if (body.IsInGroup("Player") || body.Name == "Player")
		_isPlayerNearby = false;
		
	
}

public void OnAreaBodyEntered(Node2D body)
{
	// Проверяем по группе (если в группе) или по имени
	if (body.IsInGroup("Player") || body.Name == "Player")
	{
	
		_isPlayerNearby = true;
		
	}
}



// Обработка нажатия кнопки (вызывается каждый кадр)
public override void _Process(double delta)
{
	
	
	// Проверка, что игрок рядом и нажал нужную кнопку
	if (_isPlayerNearby && Input.IsActionJustPressed("interact"))
	{
		
		panel.Visible = true;
		
	
	}
}


	
}
