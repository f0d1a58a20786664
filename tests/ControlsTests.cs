using Xunit;

namespace Tests
{
    public class ControlsTests
    {
        [Fact]
        public void ActionsJoinTheControlsMenu()
        {
            using (Session s = new Session())
            {
                Assert.Contains("0. Jump: [Space] []\n1. Toggle HUD: [F6] []\n2. Move HUD: [F7] []\n3. Reset Statistics: [F8] []", s.Do("controls"));
                Assert.Contains("6 binding slots created (expected 6)", s.Log);
            }
        }

        [Fact]
        public void SavedRebindTogglesAndShowsInFooter()
        {
            string folder;
            using (Session s = new Session())
            {
                folder = s.Folder;
                s.Do("controls", "rebind 1 0 F9", "close");
                Assert.Contains("F9: HUD   |   F7: Move   |   F8: Reset", s.Do("key F9", "show"));
            }
            using (Session s = new Session(folder: folder))
            {
                Assert.Contains("HUD hidden", s.Do("key F6", "show"));
                Assert.Contains("F9: HUD", s.Do("key F9", "show"));
            }
        }

        [Fact]
        public void ConfigKeysWhenNativeBindingsAreOff()
        {
            using (Session s = new Session("[Controls]\nUseNativeBindings = false\n[HUD]\nToggleKey = F2\nResetKey = R\n"))
            {
                Assert.Contains("HUD hidden", s.Do("key F6", "show"));
                Assert.Contains("F2: HUD   |   F7: Move   |   R: Reset", s.Do("key F2", "show"));
                Assert.Contains("MOVE HUD", s.Do("key F7", "show"));
                Assert.Contains("Combat statistics reset.", s.Do("key F7", "key R"));
                Assert.DoesNotContain("Toggle HUD", s.Do("controls"));
            }
        }
    }
}
