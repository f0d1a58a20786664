using System;
using System.Globalization;
using System.Text.RegularExpressions;
using CombatStatistics;
using Xunit;

namespace Tests
{
    public class HudTests
    {
        private static float Setting(string config, string key) { return float.Parse(Regex.Match(config, "\n" + key + " = (.*)\n").Groups[1].Value, CultureInfo.InvariantCulture); }

        [Fact]
        public void F6ShowsAndHidesAndAMenuHides()
        {
            using (Session s = new Session())
            {
                Assert.Contains("HUD hidden", s.Do("show"));
                Assert.Contains("COMBAT STATISTICS", s.Do("key F6", "show"));
                Assert.Contains("HUD hidden", s.Do("menu", "show"));
                Assert.Contains("COMBAT STATISTICS", s.Do("menu", "show"));
                Assert.Contains("HUD hidden", s.Do("key F6", "show"));
            }
        }

        [Fact]
        public void NativePanelAtConfiguredPosition()
        {
            using (Session s = new Session("[HUD]\nX = 100\nY = 200\n"))
            {
                string shown = s.Do("key F6", "show");
                Assert.Contains("Native HUD attached", s.Log);
                Assert.Contains("HUD drawn by NGUI:\n  fill 100,200 340x430 RGBA(1.000, 1.000, 1.000, 1.000) sprite WindowBackground", shown);
                Assert.Contains("text 113,217 COMBAT STATISTICS", shown);
            }
        }

        [Fact]
        public void ImguiWhenNguiIsMissingOrTurnedOff()
        {
            using (Session s = new Session(ngui: false))
            {
                Assert.Contains("HUD hidden", s.Do("key F6", "wait 2", "show"));
                Assert.Contains("HUD drawn by IMGUI:\n  fill 1556,28 340x430", s.Do("wait 1.5", "show"));
                Assert.Contains("IMGUI for this HUD session (NGUI unavailable for 3 seconds)", s.Log);
                Assert.Contains("HUD hidden", s.Do("key F6", "key F6", "show"));
            }
            using (Session s = new Session("[HUD]\nUseNativeHud = false\n"))
                Assert.Contains("HUD drawn by IMGUI:\n  fill 1556,28 340x430", s.Do("key F6", "show"));
        }

        [Fact]
        public void F7MovesByDragAndArrowsAndSaves()
        {
            using (Session s = new Session())
            {
                Assert.Contains("MOVE HUD / DRAG HERE", s.Do("key F6", "key F7", "show"));
                string shown = s.Do("mouse 1600 1040 down", "mouse 1000 800", "mouse 1000 800 up", "hold LeftArrow 0.5", "show");
                Assert.Contains("fill 746,268 340x430", shown);
                Assert.Contains("mouse look turned 0; UI clicks 0", shown);
                s.Do("key Escape");
                Assert.Equal(746, Setting(s.Config, "X"), 1);
                Assert.Equal(268, Setting(s.Config, "Y"), 1);
                Assert.Contains("mouse look turned -500; UI clicks 1", s.Do("mouse 500 800 down", "show"));
                s.Do("mouse 500 800 up", "key F7", "hold DownArrow 0.5", "key F7");
                Assert.Equal(478, Setting(s.Config, "Y"), 1);
            }
        }

        [Fact]
        public void SceneChangeStartsANewSession()
        {
            using (Session s = new Session())
            {
                s.Do("key F6", "hit player Wolf 30", "key F7", "hold LeftArrow 0.5", "scene");
                Assert.Equal(0, CombatLog.PlayerTotal);
                Assert.Contains("HUD hidden", s.Do("show"));
                Assert.Contains("X = 1346", s.Config);
                Assert.DoesNotContain("MOVE HUD", s.Do("key F6", "show"));
            }
        }
    }
}
