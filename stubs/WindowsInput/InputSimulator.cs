// Stands in for WindowsInput.InputSimulator (InputSimulator): synthesized keyboard input is a device, so this is a plain stand-in that sends no input.
namespace WindowsInput;

public static class InputSimulator
{
    public static void SimulateKeyDown(VirtualKeyCode keyCode)
    {
    }

    public static void SimulateKeyPress(VirtualKeyCode keyCode)
    {
    }

    public static void SimulateTextEntry(string text)
    {
    }
}
