/// <summary>
/// The touch messages that TouchGestures sends to the touched object.
/// </summary>
public interface ISimpleTouchGestures {
	void OnTap(TargetedTouch targetedTouch);
	void OnDoubleTap(TargetedTouch targetedTouch);
	void OnTouchMove(TargetedTouch targetedTouch);
}
