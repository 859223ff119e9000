/*
 * Loads display and audio settings from a config file in user storage, puts them into the checkbox
 * and sliders without firing their signals, then applies them to the window and the audio buses.
 * After that, each slider change goes straight to its named bus in decibels and the checkbox
 * switches the window mode. The save button writes the current control values back to the same
 * file. The resolution button switches between two window sizes, reading the size back out of the
 * text it has just set.
 */
using Godot;

public partial class SettingsWindow : TextureRect
{
	private string configPath = "user://settings.cfg";
	private ConfigFile config = new ConfigFile();
	private CheckBox fullscreenCheckbox;
	private HSlider volumeMusicSlider;
	private HSlider volumeSfxSlider;
	private HSlider volumeMasterSlider;
	private Button saveButton;
	private Button resolutionSwapButton;
    private Button resolutionButton;

    [Export]
    private Texture2D range1600;
    [Export]
    private Texture2D range1920;
    /// <summary>
    /// 0 means 1600x900 is shown and 1 means 1920x1080; it starts at 0 and is never saved.
    /// </summary>
    private int resolutionIndex = 0;
	public override void _Ready()
	{
        resolutionSwapButton = GetNode<Button>("Sprite2D/Sprite2D/Button4");
        resolutionButton = GetNode<Button>("Sprite2D/Sprite2D/Button2");
        saveButton = GetNode<Button>("SaveButton");
		fullscreenCheckbox = GetNode<CheckBox>("CheckBox");
		volumeMusicSlider = GetNode<HSlider>("HSlider");
		volumeSfxSlider = GetNode<HSlider>("HSlider2");
		volumeMasterSlider = GetNode<HSlider>("HSlider3");
		fullscreenCheckbox.Toggled += OnFullscreenToggled;
        resolutionSwapButton.Pressed += OnResolutionSwapPressed;


        // Подключаем ползунки к индивидуальным шинам
        volumeMusicSlider.ValueChanged += (double value) => OnBusVolumeChanged("Music", (float)value);
		volumeSfxSlider.ValueChanged += (double value) => OnBusVolumeChanged("SFX", (float)value);
		volumeMasterSlider.ValueChanged += (double value) => OnBusVolumeChanged("Master", (float)value);
		saveButton.Pressed += SaveSettings;
		// Runs after the handlers are attached, because it reads the looked-up controls.
		LoadSettings();
	}

	private void LoadSettings()
	{
		var loadError = config.Load(configPath);
		// On any load error, such as a missing file, the controls keep their scene values and no
		// window or bus is changed.
		if (loadError != Error.Ok)
		{
			GD.Print("Файл настроек не найден. Используются значения по умолчанию.");
			return;
		}

		// GetValue returns the given default when the key is absent, so a partial file still
		// loads.
		bool isFullscreen = (bool)config.GetValue("Video", "Fullscreen", false);
        if (!isFullscreen) {
            // A windowed start always gets 1600x900, which matches resolutionIndex 0.
            DisplayServer.WindowSetSize(new Vector2I(1600, 900));
        }
		float volume = (float)config.GetValue("Audio", "MasterVolume", 1.0f);
		float musicVolume = (float)config.GetValue("Audio", "MusicVolume", 1.0f);
		float sfxVolume = (float)config.GetValue("Audio", "SfxVolume", 1.0f);

		// The NoSignal setters stop the handlers from firing here, so each value is applied once
		// by the calls below.
		if (fullscreenCheckbox != null) fullscreenCheckbox.SetPressedNoSignal(isFullscreen);
		if (volumeMasterSlider != null) volumeMasterSlider.SetValueNoSignal(volume);
		if (volumeMusicSlider != null) volumeMusicSlider.SetValueNoSignal(musicVolume);
		if (volumeSfxSlider != null) volumeSfxSlider.SetValueNoSignal(sfxVolume);

		ApplyFullscreen(isFullscreen);
		ApplyVolume(volume);
		OnBusVolumeChanged("Music", musicVolume);
		OnBusVolumeChanged("SFX", sfxVolume);
	}

    private void OnResolutionSwapPressed()
    {
        if (resolutionIndex == 0)
        {
            resolutionButton.Text = "1920x1080";
            resolutionButton.Icon = range1920;
            resolutionIndex = 1;
        }
        else
        { 
            resolutionButton.Text = "1600x900";
            resolutionButton.Icon = range1600;
            resolutionIndex = 0;
        }

        // For example, "1920x1080" splits into "1920" and "1080", which resizes the window to
        // 1920x1080.
        var parts = resolutionButton.Text.Split('x');
        
        if (parts.Length == 2)
        {
            if (int.TryParse(parts[0], out int width) && int.TryParse(parts[1], out int height))
            {
                DisplayServer.WindowSetSize(new Vector2I(width, height));
            }
        }
    }

    private void SaveSettings()
	{
		// If the checkbox or a slider is missing, the defaults false and 1.0 are written instead.
		config.SetValue("Video", "Fullscreen", fullscreenCheckbox?.ButtonPressed ?? false);
		config.SetValue("Audio", "MasterVolume", volumeMasterSlider?.Value ?? 1.0d);
		config.SetValue("Audio", "MusicVolume", volumeMusicSlider?.Value ?? 1.0d);
		config.SetValue("Audio", "SfxVolume", volumeSfxSlider?.Value ?? 1.0d);
        config.Save(configPath);
		GD.Print("Настройки успешно сохранены!");
	}

	

	private void OnFullscreenToggled(bool toggledOn)
	{
		ApplyFullscreen(toggledOn);
	}

    private void OnBusVolumeChanged(string busName, float linearValue)
    {
        // Ищем номер шины по имени
        int busIndex = AudioServer.GetBusIndex(busName);

        if (busIndex == -1)
        {
            GD.PrintErr($"Ошибка: Звуковая шина '{busName}' не найдена!");
            return;
        }

        // Устанавливаем уровень звука шины
        float dbValue = Mathf.LinearToDb(linearValue); // Минус бесконечность при 0
        AudioServer.SetBusVolumeDb(busIndex, dbValue);

        GD.Print($"Шина {busName} изменена. Линейно: {linearValue}, в Децибелах: {dbValue} dB");
    }

    private void ApplyFullscreen(bool isFullscreen)
	{
		if (isFullscreen)
		{
			DisplayServer.WindowSetMode(DisplayServer.WindowMode.ExclusiveFullscreen);
		}
		else
		{
			DisplayServer.WindowSetMode(DisplayServer.WindowMode.Windowed);
            DisplayServer.WindowSetMode(DisplayServer.WindowMode.Windowed);
        }
    }

	private void ApplyVolume(float volumeLinear)
	{
		int busIndex = AudioServer.GetBusIndex("Master");
		float volumeDb = Mathf.LinearToDb(volumeLinear);
		AudioServer.SetBusVolumeDb(busIndex, volumeDb);
	}
}
