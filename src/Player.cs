/*
 * Moves a top-down character each physics frame from four input actions, picks a walk animation,
 * and moves the held-item sprite onto the hand for the facing direction. _Ready must run first,
 * because it fetches the child nodes that the other methods use. While SetIsAnimating(true) is in
 * effect, _PhysicsProcess returns early and neither moves nor animates.
 */
using Godot;

public partial class Player : CharacterBody2D
{	
	public Sprite2D _heldItem;
	private AnimatedSprite2D _animatedSprite;
	private Vector2 _velocity = Vector2.Zero;
	private CollisionShape2D _collision;
	private const float TargetSpeed = 100f;
	private const float Acceleration = 10f;
	
	private Node2D _downHand;
	private Node2D _upHand;
	private Node2D _leftHand;
	private Node2D _rightHand;

	private bool _isAnimating = false;

	public override void _Ready()
	{	
		_downHand = GetNode<Node2D>("DownHand");
		_upHand = GetNode<Node2D>("UpHand");
		_leftHand = GetNode<Node2D>("LeftHand");
		_rightHand = GetNode<Node2D>("RightHand");
		_heldItem = GetNode<Sprite2D>("Sprite2D2");
		// Called before _animatedSprite is fetched, which works because it only touches the hand
		// nodes and _heldItem assigned above.
		UpdateHandDirection("down");

		_animatedSprite = GetNode<AnimatedSprite2D>("AnimatedSprite2D");
		_collision = GetNode<CollisionShape2D>("CollisionShape2D"); 
	}

	public void SetIsAnimating(bool state){
		_isAnimating = state;
	}

	public void UpdateHandDirection(string direction) {
		_downHand.Visible = false;
		_upHand.Visible = false;
		_leftHand.Visible = false;
		_rightHand.Visible = false;
		// After this reset, an unrecognised direction leaves every hand hidden and the item at
		// z-index 0 in its previous position.
		_heldItem.ZIndex = 0;

		switch (direction.ToLower()){
			case "down":
				_downHand.Visible = true;
				_heldItem.Position = _downHand.Position;
				_heldItem.ZIndex = 3;
				break;
			case "up":
				_upHand.Visible = true;
				_heldItem.Position = _upHand.Position;
				_heldItem.ZIndex = 0;
				break;
			case "left":
				_leftHand.Visible = true;
				_heldItem.Position = _leftHand.Position;
				_heldItem.ZIndex = -1;
				break;
			case "right":
				_rightHand.Visible = true;
				_heldItem.Position = _rightHand.Position;
				_heldItem.ZIndex = 3;
				break;
		}
	}
	
	
	public override void _PhysicsProcess(double delta)
	{
		if (_isAnimating) {
			return;
		}

		var xinput = Input.GetAxis("move_left", "move_right");
		var yinput = Input.GetAxis("move_up", "move_down");
		
		var motionInput = new Vector2(xinput, yinput);
		
		// Input is not normalised, so diagonal input (1, 1) gives a speed of about 141 instead of
		// 100.
		Velocity = motionInput * TargetSpeed;
		MoveAndSlide();

		// Horizontal input takes priority, so holding left and up plays go_left.
		if (motionInput.X != 0) {
			if (motionInput.X < 0) {
				_animatedSprite.Play("go_left");
				UpdateHandDirection("left");
			}
			
			if (motionInput.X > 0) {
				_animatedSprite.Play("go_right");
				UpdateHandDirection("right");
			}
		} else if (motionInput.Y != 0) {
			if (motionInput.Y < 0) {
				_animatedSprite.Play("go_back");
				UpdateHandDirection("up");
			}
				
			if (motionInput.Y > 0) {
				_animatedSprite.Play("go_down");
				UpdateHandDirection("down");
			}
		} else { 
			// The hands are not updated here, so they keep the last facing.
			_animatedSprite.Stop();
		}
	}
}
