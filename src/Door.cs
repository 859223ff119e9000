/*
 * A door that the player opens and closes with the interact action while standing inside its child
 * Area2D. The area's enter and exit signals set a proximity flag, and _Process checks that flag
 * every frame before calling ToggleDoor. Opening or closing plays the sound and animation and
 * flips the open flag at once. After a 0.3 second timer, the collision shape is disabled or
 * re-enabled so that blocking follows the animation.
 */
using Godot;

public partial class Door : StaticBody2D
{
    /// <summary>
    /// Assigned in the inspector; OpenDoor and CloseDoor both call Play on it.
    /// </summary>
    [Export] private AudioStreamPlayer2D _audioStreamPlayer;
    private AnimatedSprite2D _animatedSprite;
    private CollisionShape2D _doorCollision;
    private Area2D _playerArea; // Ссылка на Area2D
    private bool _isPlayerNearby = false;
    private bool _isOpen = false;

    public override void _Ready()
    {
        _playerArea = GetNode<Area2D>("Area2D"); // Получаем узел Area2D
        _animatedSprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D");
        _doorCollision = GetNode<CollisionShape2D>("CollisionShape2D");

        // Starts in the closed animation to match _isOpen being false.
        _animatedSprite.Play("Close");

        // Подключение сигналов Area2D
        _playerArea.BodyEntered += OnDetectionAreaBodyEntered;
        _playerArea.BodyExited += OnDetectionAreaBodyExited;
    }

    public override void _Process(double delta)
    {
        // IsActionJustPressed is true only on the frame the key goes down, so holding it toggles
        // once.
        if (_isPlayerNearby && Input.IsActionJustPressed("interact"))
        {
            // Логика открытия/закрытия двери
            GD.Print("DooInteract");
            ToggleDoor();
        }
    }

    private void ToggleDoor()
    {
        GD.Print("ToggleDoor");
        if (_isOpen)
        {
            CloseDoor();
        }
        else
        {
            OpenDoor();
        }
    }

    public async void OpenDoor()
    {
        _audioStreamPlayer.Play();
        _animatedSprite.Play("Open");
        // The flag changes before the delay, so ToggleDoor sees the new state right away.
        _isOpen = true;
        GD.Print("Door is open");

        // Ждей, чтобы коллизия отключалась после завершения анимации
        await ToSignal(GetTree().CreateTimer(.3), SceneTreeTimer.SignalName.Timeout);

        if (_doorCollision != null)
        {
            // Deferred so the physics shape changes outside the physics step, not in the middle of
            // it.
            _doorCollision.SetDeferred(CollisionShape2D.PropertyName.Disabled, true);
            
        }
    }

    public async void CloseDoor()
    {
        _audioStreamPlayer.Play();
        _animatedSprite.Play("Close");
        _isOpen = false;
        GD.Print("Door is close");

        await ToSignal(GetTree().CreateTimer(.3), SceneTreeTimer.SignalName.Timeout);

        if (_doorCollision != null)
        {
            _doorCollision.SetDeferred(CollisionShape2D.PropertyName.Disabled, false);
        }
    }

    private void OnDetectionAreaBodyEntered(Node2D body)
    {
        // A body counts as the player if it is in the Player group or its node is named Player.
        if (body.IsInGroup("Player") || body.Name == "Player")
        {
            _isPlayerNearby = true;
        }
    }

    private void OnDetectionAreaBodyExited(Node2D body)
    {
        if (body.IsInGroup("Player") || body.Name == "Player")
        {
            _isPlayerNearby = false;
        }
    }
}
