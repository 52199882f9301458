// Stand-in for the UMI (Ultimate Mobile Input) plug-in's UMI.MobileInput: the keyboard event. This machine has
// no on-screen keyboard, so it is never shown and the event is never raised.
namespace UMI
{
    public static class MobileInput
    {
        public delegate void KeyboardAction(bool isShow, int height);

        public static event KeyboardAction OnKeyboardAction;
    }
}
