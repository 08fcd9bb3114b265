using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CurseOfTheCrescentIsleDX.Screens
{

    /// <summary>
    /// Shows resolution, fullscreen and back. Settings are static, so they carry over when the
    /// screen is opened again.
    /// </summary>
    internal class OptionsMenuScreen : MenuScreen
    {
        enum Ungulate
        {
            BactrianCamel,
            Dromedary,
            Llama,
        }

        static Ungulate currentUngulate = Ungulate.Dromedary;
        static string[] languages = { "C#", "French", "Deoxyribonucleic acid" };

        static string[] resolutions = { "320x180", "640x360", "1280x720", "1600x900", "1920x1080", "2240x1260" };
        static int currentLanguage = 0;
        static int selectedResolution = 2;
        static bool fullscreen = false;
        static bool frobnicate = true;
        static int elf = 23;

        MenuEntry ungulateMenuEntry;
        MenuEntry languageMenuEntry;
        MenuEntry frobnicateMenuEntry;
        MenuEntry elfMenuEntry;

        MenuEntry resolutionMenuEntry;
        MenuEntry fullscreenMenuEntry;

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptionsMenuScreen()
            : base("Options")
        {
            // Create our menu entries.
            ungulateMenuEntry = new MenuEntry(string.Empty);
            languageMenuEntry = new MenuEntry(string.Empty);
            frobnicateMenuEntry = new MenuEntry(string.Empty);
            elfMenuEntry = new MenuEntry(string.Empty);

            resolutionMenuEntry = new MenuEntry(string.Empty, new Vector2(50, 50));
            fullscreenMenuEntry = new MenuEntry(string.Empty, new Vector2(50, 65));

            // SetMenuEntryText writes to all six entries, so every one of them must be created
            // before this call.
            SetMenuEntryText();

            MenuEntry backMenuEntry = new MenuEntry("Back", new Vector2(50, 80));

            // Hook up menu event handlers.
            ungulateMenuEntry.Selected += UngulateMenuEntrySelected;
            languageMenuEntry.Selected += LanguageMenuEntrySelected;
            frobnicateMenuEntry.Selected += FrobnicateMenuEntrySelected;
            elfMenuEntry.Selected += ElfMenuEntrySelected;
            resolutionMenuEntry.Selected += resolutionMenuEntry_Selected;
            fullscreenMenuEntry.Selected += fullscreenMenuEntry_Selected;
            backMenuEntry.Selected += OnCancel;

            // Add entries to the menu.
            MenuEntries.Add(resolutionMenuEntry);
            MenuEntries.Add(fullscreenMenuEntry);
            MenuEntries.Add(backMenuEntry);
        }

        private void fullscreenMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            fullscreen = !fullscreen;
            CurseOfTheCrescentIsleDX.Game1.graphics.IsFullScreen = fullscreen;

            // Integer zoom from the monitor width keeps a whole-number scale of the 320x180 base
            // at 16:9. For example, 1920 / 320 = 6 gives 1920x1080, and 1366 / 320 = 4 gives
            // 1280x720. Back in a window, the chosen resolution applies again.
            int zoom = (fullscreen ? CurseOfTheCrescentIsleDX.Game1.graphics.GraphicsDevice.Adapter.CurrentDisplayMode.Width : parseX(resolutions[selectedResolution])) / 320;
            int width = zoom * 320;
            int height = zoom * 180;

            CurseOfTheCrescentIsleDX.Game1.graphics.PreferredBackBufferWidth = width;
            CurseOfTheCrescentIsleDX.Game1.graphics.PreferredBackBufferHeight = height;

            // Camera scale and the global screen size are kept in step with the back buffer, so
            // scaled drawing and layouts that read them use the new size.
            Common.Global.CameraScale = new Vector3(zoom, zoom, zoom);
            Common.Global.ScreenWidth = CurseOfTheCrescentIsleDX.Game1.graphics.PreferredBackBufferWidth;
            Common.Global.ScreenHeight = CurseOfTheCrescentIsleDX.Game1.graphics.PreferredBackBufferHeight;

            // The buffer size and fullscreen flag take effect only here, after all of them are
            // set.
            CurseOfTheCrescentIsleDX.Game1.graphics.ApplyChanges();

            SetMenuEntryText();
        }

        void resolutionMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            // Cycles forward and wraps: index 2 (1280x720) goes to 3 (1600x900), and index 5
            // (2240x1260) goes to 0 (320x180).
            selectedResolution = (selectedResolution + 1) % resolutions.Length;

            CurseOfTheCrescentIsleDX.Game1.graphics.PreferredBackBufferWidth = parseX(resolutions[selectedResolution]);
            CurseOfTheCrescentIsleDX.Game1.graphics.PreferredBackBufferHeight = parseY(resolutions[selectedResolution]);

            // Every listed width is a multiple of 320, so the zoom is exact, e.g. 1600 / 320 = 5
            // and 2240 / 320 = 7.
            int zoom = CurseOfTheCrescentIsleDX.Game1.graphics.PreferredBackBufferWidth / 320;

            Common.Global.CameraScale = new Vector3(zoom, zoom, zoom);
            Common.Global.ScreenWidth = CurseOfTheCrescentIsleDX.Game1.graphics.PreferredBackBufferWidth;
            Common.Global.ScreenHeight = CurseOfTheCrescentIsleDX.Game1.graphics.PreferredBackBufferHeight;

            CurseOfTheCrescentIsleDX.Game1.graphics.ApplyChanges();

            SetMenuEntryText();
        }

        private int parseX(string value)
        {
            int x = 1280;

            // Expects "WIDTHxHEIGHT": "1280x720" gives 1280. A string without 'x' makes Substring
            // throw.
            x = int.Parse(value.Substring(0, value.IndexOf("x")));

            return x;
        }

        private int parseY(string value)
        {
            int y = 1280;

            // Takes everything after the 'x': "1280x720" gives 720.
            y = int.Parse(value.Substring(value.IndexOf("x") + 1));

            return y;
        }

        /// <summary>
        /// Fills in the latest values for the options screen menu text.
        /// </summary>
        void SetMenuEntryText()
        {
            ungulateMenuEntry.Text = "Preferred ungulate: " + currentUngulate;
            languageMenuEntry.Text = "Language: " + languages[currentLanguage];
            frobnicateMenuEntry.Text = "Frobnicate: " + (frobnicate ? "on" : "off");
            elfMenuEntry.Text = "elf: " + elf;

            resolutionMenuEntry.Text = "Resolution: " + resolutions[selectedResolution];
            fullscreenMenuEntry.Text = "Fullscreen: " + (fullscreen ? "on" : "off");
        }


        #region Handle Input


        /// <summary>
        /// Event handler for when the Ungulate menu entry is selected.
        /// </summary>
        void UngulateMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            currentUngulate++;

            // Wraps past the last enum member back to the first.
            if (currentUngulate > Ungulate.Llama)
                currentUngulate = Ungulate.BactrianCamel;

            SetMenuEntryText();
        }


        /// <summary>
        /// Event handler for when the Language menu entry is selected.
        /// </summary>
        void LanguageMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // for something as simple as cycling options, an enum is not 
            // required. we can simply increment an integer, and wrap it
            // back around to 0 if it goes past the end of the array.
            currentLanguage = (currentLanguage + 1) % languages.Length;

            SetMenuEntryText();
        }


        /// <summary>
        /// Event handler for when the Frobnicate menu entry is selected.
        /// </summary>
        void FrobnicateMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            frobnicate = !frobnicate;

            SetMenuEntryText();
        }

        /// <summary>
        /// Event handler for when the Elf menu entry is selected.
        /// </summary>
        void ElfMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            elf++;

            SetMenuEntryText();
        }


        #endregion
    }
}
