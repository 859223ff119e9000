/*
 * Runs a door that starts closed and opens when the linked DayManager's day matches ActiveDay. The
 * day is checked once on ready and again on every DayChanged. Opening plays the sound and
 * animation, then turns off the collision shape.
 */
using Godot;

public partial class StaticBody2d2 : StaticBody2D
{
	[Export]
	private AudioStreamPlayer2D _audioStreamPlayer;
	private AnimatedSprite2D _animatedSprite;
	private CollisionShape2D _doorCollision;
	public override void _Ready()
	{
		_animatedSprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D");

		_doorCollision = GetNode<CollisionShape2D>("CollisionShape2D");

		_animatedSprite.Play("Close");

		// With no Manager assigned, the door stays closed unless OpenDoor is called directly.
		if (Manager != null)
		{
            GD.Print("не нул");
            Manager.DayChanged += OnDayChanged;
			OpenOnActiveDay(Manager.CurrentDay);
		}
    }

    private void OnDayChanged(int dayIndex)
    {
        GD.Print("день верный число");
        // The int from the signal is cast to the GameDay enum for the comparison.
        OpenOnActiveDay((DayManager.GameDay)dayIndex);
    }

	private void OpenOnActiveDay(DayManager.GameDay currentDay)
	{
        if (currentDay == ActiveDay)
		{
			GD.Print("день верный");
			OpenDoor();
		}
	}

	public void OpenDoor()
	{
		_audioStreamPlayer.Play();
		_animatedSprite.Play("Open");
		_isOpen = true;
		GD.Print("Door is open");
		if (_doorCollision != null)
		{
			// Deferred, so the shape is turned off after the current physics step rather than
			// during it.
			_doorCollision.SetDeferred(CollisionShape2D.PropertyName.Disabled, true);
		}
	}

	private bool _isOpen = false;

	[Export]
	public DayManager Manager;
	[Export]
	public DayManager.GameDay ActiveDay = DayManager.GameDay.Day4;
}
