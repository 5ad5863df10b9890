using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ProfileTests
    {

        [Fact]
        public void QuittingSavesAndTheNextStartLoadsTheProfile()
        {
            Session first = Session.AtMenu();
            first.Click("Options");
            first.Arrow(6);
            first.Arrow(1);
            first.Arrow(3);
            GUIDrawn area = GUI.Drawn.First(d => d.kind == "textarea");
            first.Run(string.Format("click {0:0} {1:0}", area.rect.center.x, area.rect.center.y));
            for (int i = 0; i < 10; i++) first.Run("key Backspace");
            first.Run("type Ana", "wait 0.2");
            first.Click("BACK");
            first.Run("quit");

            Session second = new Session(first.DataPath);
            second.Run("wait 1");
            Assert.NotNull(Session.Drawn("texture", "PellaRa/Spanish/_Black/splash_1024x768.png"));
            second.Run("wait 5");
            Assert.NotNull(Session.Drawn("texture", "IntroFilm"));
            Assert.DoesNotContain("IntroFilmSound", second.Screen());
            second.Run("wait 6");
            Assert.NotNull(Session.Drawn("button", "Modo carrera"));
            Assert.Contains("sound \"MenuMusic\" volume 0.00", second.Screen());
            second.Click("Opciones");
            Assert.NotNull(Session.Drawn("textarea", "Ana"));
            second.Click("BACK");
            second.Click("Modo relax");
            second.Click("GO!");
            second.Run("wait 10");
            Assert.Contains(GUI.Drawn, d => d.text.StartsWith("Tiempo: 00:00:0"));
        }

        [Fact]
        public void ProfileFileKeepsAllThreeSlotsAndTheGlobals()
        {
            Session s = Session.AtMenu();
            ConfigGame config = Session.Find<ConfigGame>();
            for (int p = 0; p < 3; p++)
            {
                PlayerPrefs.SetString(p + "NICK", "Nick" + p);
                PlayerPrefs.SetInt(p + "NUM_BALLS", 12 + p);
                PlayerPrefs.SetInt(p + "SCORE_LEVEL_7", p + 1);
                PlayerPrefs.SetFloat(p + "BEST_TIME_RESOLVE_7", 10.5f + p);
                PlayerPrefs.SetInt(p + "PERGAMINO_4", 1);
                PlayerPrefs.SetInt(p + "SHOW_HELP", 1);
                PlayerPrefs.SetInt(p + "LANGUAGE", p);
            }
            PlayerPrefs.SetInt("FINAL_FB_MESSAGE", 1);
            PlayerPrefs.SetInt("FIRST_FB_CONNECT", 1);
            PlayerPrefs.SetInt("PROFILE", 2);
            config.Save();
            PlayerPrefs.DeleteAll();
            typeof(ConfigGame).GetMethod("Load", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(config, null);
            for (int p = 0; p < 3; p++)
            {
                Assert.Equal("Nick" + p, PlayerPrefs.GetString(p + "NICK"));
                Assert.Equal(12 + p, PlayerPrefs.GetInt(p + "NUM_BALLS"));
                Assert.Equal(p + 1, PlayerPrefs.GetInt(p + "SCORE_LEVEL_7"));
                Assert.Equal(10.5f + p, PlayerPrefs.GetFloat(p + "BEST_TIME_RESOLVE_7"));
                Assert.Equal(1, PlayerPrefs.GetInt(p + "PERGAMINO_4"));
                Assert.Equal(1, PlayerPrefs.GetInt(p + "SHOW_HELP"));
                Assert.Equal(p, PlayerPrefs.GetInt(p + "LANGUAGE"));
                Assert.Equal(0, PlayerPrefs.GetInt(p + "SCORE_LEVEL_8"));
            }
            Assert.Equal(1, PlayerPrefs.GetInt("FINAL_FB_MESSAGE"));
            Assert.Equal(1, PlayerPrefs.GetInt("FIRST_FB_CONNECT"));
            Assert.Equal(2, PlayerPrefs.GetInt("PROFILE"));

            // ResetProfile clears one slot's progress and the shared page and level.
            PlayerPrefs.SetInt("LEVEL_PAGE", 2);
            config.ResetProfile(1);
            Assert.Equal(0, PlayerPrefs.GetInt("1SCORE_LEVEL_7"));
            Assert.Equal(0f, PlayerPrefs.GetFloat("1BEST_TIME_RESOLVE_7"));
            Assert.Equal(0, PlayerPrefs.GetInt("1PERGAMINO_0"));
            Assert.Equal(0, PlayerPrefs.GetInt("1SHOW_HELP"));
            Assert.Equal(0, PlayerPrefs.GetInt("LEVEL_PAGE"));
            Assert.Equal(3, PlayerPrefs.GetInt("2SCORE_LEVEL_7"));
        }

        [Fact]
        public void AProfileFileOfAnotherVersionIsIgnored()
        {
            string data = Session.NewDataPath();
            Session first = Session.AtMenu(data);
            PlayerPrefs.SetInt("0LANGUAGE", 1);
            first.Run("quit");
            byte[] bytes = File.ReadAllBytes(first.ProfileFile);
            bytes[0] = 6;
            File.WriteAllBytes(first.ProfileFile, bytes);

            Session second = Session.AtMenu(data);
            Assert.False(PlayerPrefs.HasKey("0LANGUAGE"));
            Assert.NotNull(Session.Drawn("button", "Racing mode"));
        }
    }
}
