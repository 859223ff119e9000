/*
 * Runs the main menu scene. _Ready looks up child nodes by fixed paths and wires the button and
 * timer signals, and from then on all behaviour runs from those callbacks and from _Process. A
 * lamp timer flickers the menu lamp, and each time the code changes the lamp it gives the family
 * button the opposite state (active icon while dark). Opening settings holds the lamp dark and
 * plays a fire animation, and closing it relights the lamp. Play silences the music, darkens the
 * lamp and plays a door sound, and the door timer then loads the world scene.
 */
using Godot;

public partial class MainMenu : Control
{
    /// <summary>
    /// Each "Active" or "On" texture is swapped in for its "Stop" or "Off" partner by the handlers
    /// below, and all of them are assigned in the editor.
    /// </summary>
    [Export]
    public Texture2D _lampOff;

    [Export]
    public Texture2D _lampOn;

    [Export]
    public Texture2D _musicActive;

    [Export]
    public Texture2D _musicStop;

    [Export]
    public Texture2D _PlayActive;

    [Export]
    public Texture2D _PlayStop;

    [Export]
    public Texture2D _ExitActive;

    [Export]
    public Texture2D _ExitStop;

    [Export]
    public Texture2D _SettingsActive;

    [Export]
    public Texture2D _SettingsStop;

    [Export]
    public Texture2D _FamilyActive;

    [Export]
    public Texture2D _FamilyStop;

    private Button _playButton;
    private Button _settingsButton;
    private Button _exitButton;

    private Button _musicButton;
    private Button _familyButton;

    private AnimationPlayer _fireLamp;

    private Sprite2D _lamp;

    private PointLight2D _light;

    private PointLight2D _lightSettings;

    private CenterContainer _container;

    private Control _control;

    private Timer _timerLamp;

    private Timer _timerDoor; 

    private Timer _timerSettings;

    private AudioStreamPlayer2D _music;

    private AudioStreamPlayer2D _sfxDoor;

    private TextureRect _settingsWindow;



	public override void _Ready()
    {
        GetWindow().MinSize = new Vector2I(1600, 900);
		_fireLamp = GetNode<AnimationPlayer>("TextureRect/SettingsWindow/Sprite2D/AnimationPlayer");
		_container = GetNode<CenterContainer>("TextureRect/CenterContainer");
        _music = GetNode<AudioStreamPlayer2D>("Music");
        _sfxDoor = GetNode<AudioStreamPlayer2D>("SFXDoor");
        _musicButton = GetNode<Button>("TextureRect/MusicButton");
        _playButton = GetNode<Button>("TextureRect/CenterContainer/PlayButton");
        _settingsButton = GetNode<Button>("TextureRect/SettingsButton");
        _exitButton = GetNode<Button>("TextureRect/ExitButton");
        _familyButton = GetNode<Button>("TextureRect/FamilyButton");
        _lamp = GetNode<Sprite2D>("TextureRect/Sprite2D");
        _light = GetNode<PointLight2D>("TextureRect/Sprite2D/PointLight2D");
        _lightSettings = GetNode<PointLight2D>("TextureRect/SettingsWindow/Sprite2D/PointLight2D");

        _settingsWindow = GetNode<TextureRect>("TextureRect/SettingsWindow");

        _playButton.Pressed += OnPlayButtonPressed;
        _settingsButton.Pressed += OnSettingsButtonPressed;
        _exitButton.Pressed += OnExitButtonPressed;
        _playButton.MouseEntered += OnPlayActive;
        _playButton.MouseExited += OnPlayStop;
        _exitButton.MouseEntered += OnExitActive;
        _exitButton.MouseExited += OnExitStop;
        _settingsButton.MouseEntered += OnSettingsActive;
        _settingsButton.MouseExited += OnSettingsStop;
        _musicButton.Pressed += ToggleMusic;

        // Only the lamp and door timers get Timeout handlers; _Process only reads the settings
        // timer.
        _timerLamp = GetNode<Timer>("TextureRect/TimerLamp");
        _timerDoor = GetNode<Timer>("TextureRect/TimerDoor");
        _timerSettings = GetNode<Timer>("TextureRect/TimerLampSettings");

        _timerLamp.Timeout += ToggleLamp;
        // The scene change happens on the door timer's timeout, so the delay after Play equals
        // that timer's WaitTime in the scene.
        _timerDoor.Timeout += GetScenePlay;

	}

    private void GetScenePlay()
    {
        GetTree().ChangeSceneToFile("res://world.tscn");
    }

    private void ToggleLamp()
    {
        // Each timeout flips the lamp and sets the length of the next period, so over a cycle the
        // lamp stays dark about 5 s and lit about 2 s.
        if(_light.Enabled)
        {
        _lamp.Texture = _lampOff;
        _light.Enabled = false;
        _familyButton.Icon = _FamilyActive;
        _timerLamp.WaitTime = 5.0;
        } else
        {
            _lamp.Texture = _lampOn;
            _light.Enabled = true;
            _familyButton.Icon = _FamilyStop;
            _timerLamp.WaitTime = 2.0;
        }


    }

    private void OnPlayButtonPressed()
    {
        OnPlayStop();
        // Music that plays is switched off; music already off stays off.
        if (_music.Playing) ToggleMusic();
        _lamp.Texture = _lampOff;
        _light.Enabled = false;
        _familyButton.Icon = _FamilyActive;
        _sfxDoor.Play();
        // Stopping the lamp timer keeps ToggleLamp from relighting the lamp during the door delay.
        // Start(-1) runs the door timer for its configured WaitTime.
        _timerLamp.Stop();
        _timerDoor.Start(-1);
	}

	public override void _Process(double delta)
    {

        // Start(4.0) resets TimeLeft to 4 on every frame before it is read, so Energy works out to
        // 0.25 × 4 = 1.0 while the window is open.
        if(_settingsWindow.Visible)
        {
            _timerSettings.Start(4.0);
            _lightSettings.Energy = (float)(0.25 * _timerSettings.TimeLeft);
        }
    }

    private void OnSettingsButtonPressed()
    {
        // Each press flips visibility, so the same button both opens and closes the window.
        _settingsWindow.Visible = !_settingsWindow.Visible;
        if(_settingsWindow.Visible)
        {
        // The lamp timer is stopped first so its flicker cannot overwrite the dark lamp while
        // settings is open.
        _timerLamp.Stop();
		_fireLamp.Play("fire");
        _lamp.Texture = _lampOff;
        _light.Enabled = false;
        _familyButton.Icon = _FamilyActive;
        } else {
            // Restarting with -1 keeps whatever WaitTime the last ToggleLamp call left, 5 s or 2 s.
            _timerLamp.Start(-1);
            _lamp.Texture = _lampOn;
		    _fireLamp.Stop();
            _light.Enabled = true;
            _familyButton.Icon = _FamilyStop;
        }
    }


        /// <summary>
        /// The play, exit and settings hover handlers set the active icon on enter and the stop
        /// icon on exit. OnPlayButtonPressed also calls OnPlayStop directly.
        /// </summary>
        public void OnPlayActive()
    {
        _playButton.Icon = _PlayActive;
    }

    public void OnPlayStop()
    {
        _playButton.Icon = _PlayStop;
    }

    public void OnExitActive()
    {
        _exitButton.Icon = _ExitActive;
    }


    public void OnExitStop()
    {
        _exitButton.Icon = _ExitStop;
    }    

    public void OnSettingsActive()
    {
        _settingsButton.Icon = _SettingsActive;
    }

    public void OnSettingsStop()
    {
        _settingsButton.Icon = _SettingsStop;
    }

    private void ToggleMusic()
    {
        // The choice follows the player's current Playing flag, so a second call restores the
        // first state. OnPlayButtonPressed calls it only while music is playing.
        if (_music.Playing)
        {
            _music.Stop();
            _musicButton.Icon = _musicStop;
        } else {
            _music.Play();
            _musicButton.Icon = _musicActive;
        }

    }

	private void OnExitButtonPressed()
	{
		// Quits the whole application, not just this scene.
		GetTree().Quit();
	}

}
