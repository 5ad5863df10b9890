using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DataTests
    {
        [Fact]
        public void LevelManagerReadsEveryLevelOfTheFile()
        {
            Session.AtMenu();
            LevelManager levels = Session.Find<LevelManager>();
            XElement[] file = XDocument.Load(Path.Combine(Resources.RootPath, "levels.xml")).Root.Elements().ToArray();
            Assert.Equal(48, levels.GetNumStages());
            Assert.Equal(file.Length, levels.GetNumStages());
            for (int i = 0; i < file.Length; i++)
            {
                LevelManager.SStageData stage = levels.GetStageData(i);
                Assert.Equal((int)file[i].Attribute("num_balls"), stage.iNumBalls);
                Assert.Equal((int)file[i].Attribute("num_circles"), stage.iNumCercles);
                Assert.Equal(file[i].Elements().Select(m => (int)m.Attribute("slots")), stage.Moves.Select(m => m.iSlotMoves));
                Assert.Equal(file[i].Elements().Select(m => (int)m.Attribute("circle")), stage.Moves.Select(m => m.iCircle));
            }
            Assert.Null(levels.GetStageData(48).Moves);
        }

        [Fact]
        public void LocalizationSwitchesLanguagesWithWrapAroundAndKeepsTheChoice()
        {
            Session.AtMenu();
            LocalizationManager loc = Session.Find<LocalizationManager>();
            Assert.Equal("english", loc.GetLanguage());
            Assert.Equal("Options", loc.Localize("LTXT_OPTIONS"));
            loc.SwitchLanguage(true);
            Assert.Equal("catalan", loc.GetLanguage());
            Assert.Equal("Opcions", loc.Localize("LTXT_OPTIONS"));
            Assert.Equal(2, PlayerPrefs.GetInt("0LANGUAGE"));
            loc.SwitchLanguage(false);
            Assert.Equal("english", loc.GetLanguage());
            Assert.Equal(0, PlayerPrefs.GetInt("0LANGUAGE"));
            loc.SwitchLanguage(false);
            Assert.Equal("spanish", loc.GetLanguage());
            Assert.Equal("Opciones", loc.Localize("LTXT_OPTIONS"));
            Assert.Equal(1, loc.GetLanguageIndex());
            Assert.Equal("LTXT_NO_SUCH_TEXT", loc.Localize("LTXT_NO_SUCH_TEXT"));
        }
    }
}
