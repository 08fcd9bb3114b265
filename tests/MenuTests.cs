/*
 * Drives the menu screens through the shared game. Each test clears the screen stack through Play,
 * pushes a screen by hand or through a splash, sends keys with Press and lets transitions finish
 * with Pump. It then checks which screens are stacked and what Global read from the config. Press
 * calls HandleInput on the given screen directly, so it skips the manager's choice of which screen
 * gets input. Only Pump runs Update and Draw, so fades, arrivals and removals happen there.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CurseOfTheCrescentIsleDX;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Screens;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Config, title, main menu, exit question and credits.
    /// </summary>
    public class MenuTests : GameTest
    {
        // Main menu entries in selection order.
        private const int Credits = 3, Password = 4;

        public MenuTests(GameFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void StartingTheGameLoadsConfigXml()
        {
            Play(() =>
            {
                // The defaults are empty; these come from Content/Config/Config.xml.
                Assert.Contains(141, Global.PassableTiles);
                Assert.Contains(1809, Global.PassableTiles);
                Assert.Equal(new List<int> { 4 }, Global.PlatformTiles);
                Assert.Equal(new Rectangle(0, 1024, 32, 32), Global.frameDictionary[FrameType.KingStandFrame].TextureLocation);
                Assert.Equal(new List<string> { "KingWalkFrame1", "KingWalkFrame2" }, Global.animationDictionary["KingWalk"]);
                List<string> credits = Global.cutsceneDictionary["Credits"];
                // Credits entries come in threes per page: background, music, then text. Six or
                // more entries with a count divisible by three means at least two whole pages.
                Assert.True(credits.Count >= 6 && credits.Count % 3 == 0, "Credits needs two or more pages");
                Assert.Equal("Background9", credits[0]);
                Assert.StartsWith("THANK YOU FOR PLAYING!", credits[2]);
            });
        }

        [Fact]
        public void SplashLeadsToPressStartAndEnterOpensTheMenuWithTitleMusic()
        {
            Play(() =>
            {
                Manager.AddScreen(new SplashScreen("GarlarenTitle", 0), null);
                // Pump stops as soon as the press-start screen shows, so 60 frames is only an
                // upper bound. The splash's background screen stays underneath it at index 0.
                Pump(60, () => Showing("PressStartScreen"));
                Assert.IsType<BackgroundScreen>(Manager.GetScreens()[0]);
                GameScreen pressStart = Top;
                Assert.IsType<PressStartScreen>(pressStart);

                // Enter goes straight to the press-start screen. Its exit and the menu's arrival
                // happen in the frames pumped afterwards.
                Press(pressStart, Keys.Enter);
                Pump(60, () => !Showing("PressStartScreen"));

                // Names runs from bottom to top, so exact equality also proves the press-start
                // screen has left and nothing else was pushed.
                Assert.Equal(new[] { "BackgroundScreen", "MainMenuScreen" }, Names());
                Assert.True(ScreenManager.audioManager.IsSoundActive("1 - Title Screen", true));
            });
        }

        [Fact]
        public void MenuSelectionWrapsBothWays()
        {
            Play(() =>
            {
                GameScreen menu = Add(Create("MainMenuScreen"));

                // Up from the first entry wraps to PASSWORD.
                Press(menu, Keys.Up);
                Press(menu, Keys.Enter);
                Assert.Equal("PasswordScreen", Top.GetType().Name);
                // Removing the password screen makes the menu the top again. The menu keeps its
                // selection, still PASSWORD (4).
                Manager.RemoveScreen(Top);

                // Down from the last wraps to SINGLE PLAYER; three more reach CREDITS.
                Press(menu, Keys.Down, 1 + Credits);
                Press(menu, Keys.Enter);
                Assert.IsType<CreditsScreen>(Top);
            });
        }

        [Fact]
        public void EscapeAsksBeforeExitingAndEscapeAgainKeepsTheMenu()
        {
            Play(() =>
            {
                GameScreen menu = Add(Create("MainMenuScreen"));
                // Forty frames let the newly added menu finish coming on before Escape is sent.
                Pump(40);

                Press(menu, Keys.Escape);
                GameScreen question = Top;
                Assert.Equal("MessageBoxScreen", question.GetType().Name);
                Assert.True(question.IsPopup);
                // The question is a popup, so the menu stays on the stack under it instead of
                // being replaced.
                Assert.Contains(menu, Manager.GetScreens());

                // Escape is the "no" answer: the question fades out and the menu has the input.
                Press(question, Keys.Escape);
                // The message box leaves the stack only after its fade, which the stop condition
                // watches for.
                Pump(30, () => !Showing("MessageBoxScreen"));
                Assert.Same(menu, Top);
                Assert.True(menu.IsActive);
                // The menu still holds its first entry, so one Up reaches PASSWORD, as in the wrap
                // test.
                Press(menu, Keys.Up);
                Press(menu, Keys.Enter);
                Assert.Equal("PasswordScreen", Top.GetType().Name);
            });
        }

        [Fact]
        public void CreditsTurnPagesAndReturnToTheMenu()
        {
            Play(() =>
            {
                GameScreen menu = Add(Create("MainMenuScreen"));
                // From SINGLE PLAYER (0), three Downs select CREDITS (3).
                Press(menu, Keys.Down, Credits);
                Press(menu, Keys.Enter);
                CreditsScreen credits = Assert.IsType<CreditsScreen>(Top);
                List<string> pages = Global.cutsceneDictionary["Credits"];

                // Each pass checks the shown text and the playing song of one page, then turns it
                // with Enter. Page 0 reads entries 2 and 1, page 1 reads 5 and 4.
                for (int page = 0; page < pages.Count / 3; page++)
                {
                    Assert.Equal(pages[page * 3 + 2], Field<string>(credits, "text"));
                    Assert.True(ScreenManager.audioManager.IsSoundActive(pages[page * 3 + 1], true));
                    Press(credits, Keys.Enter);
                }

                // Enter on the last page left; the menu is back and still moves.
                Pump(60, () => !Showing("CreditsScreen"));
                Assert.Same(menu, Top);
                // The menu still selects CREDITS (3), so one Down reaches PASSWORD (4).
                Press(menu, Keys.Down);
                Press(menu, Keys.Enter);
                Assert.Equal("PasswordScreen", Top.GetType().Name);

                // Escape leaves from the first page too.
                Manager.RemoveScreen(Top);
                // After the password screen is removed, Up brings the selection back from PASSWORD
                // to CREDITS.
                Press(menu, Keys.Up);
                Press(menu, Keys.Enter);
                // Escape goes to the newly pushed credits screen while it is still on its first
                // page.
                Press(Top, Keys.Escape);
                Pump(60, () => !Showing("CreditsScreen"));
                Assert.Same(menu, Top);
            });
        }

        /// <summary>
        /// Type names of the stacked screens, bottom first, in the order GetScreens returns them.
        /// </summary>
        private string[] Names()
        {
            GameScreen[] screens = Manager.GetScreens();
            string[] names = new string[screens.Length];
            for (int i = 0; i < screens.Length; i++)
            {
                names[i] = screens[i].GetType().Name;
            }
            return names;
        }
    }
}
