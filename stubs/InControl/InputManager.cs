// Stand-in for InControl (InputManager, InputDevice, InputControl): no game controller attached, so the active device is the null device with nothing pressed.
namespace InControl
{
	public class InputControl
	{
		public bool IsPressed { get; set; }
	}

	public class InputDevice
	{
		public static readonly InputDevice Null = new InputDevice();

		public InputControl Action1 = new InputControl();
	}

	public class InputManager
	{
		public static InputDevice ActiveDevice
		{
			get { return InputDevice.Null; }
		}
	}
}
