using Godot;

public partial class CameraPlayer : Camera2D
{
	private float _targetZoom = 2.0f;
	
	private float step = 0.1f;
	private float speed = 8.0f;
	private float min = 2.0f;
	/// <summary>
	/// Zoom stays within 2.0 to 2.5, so five wheel steps span the range.
	/// </summary>
	private float max = 2.5f;

	public override void _Ready()
	{
	}

	public override void _UnhandledInput(InputEvent @event)
	{
		if (@event is InputEventMouseButton mouseEvent && mouseEvent.Pressed)
		{
			// 4 - колесико вверх, 5 - колесико вниз
			if (mouseEvent.ButtonIndex == MouseButton.WheelUp)
			{
				
					_targetZoom += step;
			}
			else if (mouseEvent.ButtonIndex == MouseButton.WheelDown)
			{
				
					_targetZoom -= step;
			}
			
			// Ограничиваем значение
			_targetZoom = Mathf.Clamp(_targetZoom, min, max);
		}
	}

	/// <summary>
	/// Weight at 60 fps is about 0.13: each frame closes 13% of the gap; a frame of 1/8 s or longer
	/// closes all of it.
	/// </summary>
	public override void _Process(double delta)
	{
		// Плавная интерполяция от текущего зума к целевому
		float newZoom = Mathf.Lerp(Zoom.X, _targetZoom, Mathf.Min((float)delta * speed, 1.0f));
		Zoom = new Vector2(newZoom, newZoom);
	}
}
