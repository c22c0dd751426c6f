/*
 * Shows a text label that follows a world position on screen, fading and drifting upward until
 * transparent, then destroys its object and the label.
 */
using UnityEngine;

public class FloatingScore : MonoBehaviour {

	public string amount;
	public Color color;
	
	// Private
	
	private UIText scoreText;
	private float verticalOffset;

	private static UIFont font_small_numbers;

	// Singletons
	public static UIToolkit toolkit = null;

	void Awake () {
		// toolkit must be assigned before any instance wakes; each instance rebuilds the font into
		// the shared static field.
		font_small_numbers = new UIFont(toolkit, "dimbo_white", "dimbo_white.png");
		color = Color.white;
	}
	
	void Start () {
		scoreText = font_small_numbers.addTextInstance(amount.ToString(), 0, 0);
		scoreText.pixelsFromTopLeft(0, 0, UIyAnchor.Center, UIxAnchor.Center);
		scoreText.color = color;
	}
	
	void OnDestroy () {
		scoreText.destroy();
	}
	
	void Update () {
		Vector2 p = GameControl.instance.mainCamera.WorldToScreenPoint(transform.position);
		p.y = Screen.height-p.y;
		if(scoreText.color.a>0) {
			Color c = scoreText.color;
			// Every channel drops by 0.65 per second, so alpha 1 reaches 0 in about 1.54 s while
			// the label rises roughly 61 pixels.
			c -= new Color(0.65f, 0.65f, 0.65f, 0.65f) * Time.deltaTime;
			scoreText.color = c;
			scoreText.updateText();
			verticalOffset += 40.0f*Time.deltaTime;

			UIAnchorInfo info = scoreText.anchorInfo;
			info.OffsetX = p.x;
			info.OffsetY = p.y - verticalOffset;
			scoreText.anchorInfo = info;
			scoreText.refreshPosition();
		} else {
			Destroy(gameObject);
		}
	}
}
