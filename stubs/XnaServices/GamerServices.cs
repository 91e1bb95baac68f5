// Stand-in for XNA's GamerServices, a sign-in service that is not rebuilt here: nobody signs in,
// and there is no system guide.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class SignedInGamer
    {
        public PlayerIndex PlayerIndex { get; set; }

        public static event EventHandler<SignedInEventArgs> SignedIn;
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public static class Guide
    {
        public static bool IsVisible
        {
            get { return false; }
        }
    }

    public class AvatarAnimation { }
}
