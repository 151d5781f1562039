/*
 * Builds full paths to four sound files under a fixed install folder, with click and pop files in
 * a SoundsClick subfolder and mechanical and tap files in a Sounds subfolder. Every path getter
 * reads AppPath, so reading any sound path also sets the process's working directory.
 */
using Microsoft.Win32;
using System.IO;

namespace SolriDor.Panoramic.WinCE
{
	public static class PanSounds
	{
		static string soundClick = "KeySoft.wav";
		static string soundPop = "Pop.wav";
		static string soundMechanical = "mechanical_1.wav";
		static string soundTap = "Tap.wav";


        public static string AppPath
        {
            get
            {
                string filePath = @"c:\Program Files\Contoso";
                // This runs on every read, so relative paths opened elsewhere resolve against the
                // install folder after any sound path is fetched.
                System.IO.Directory.SetCurrentDirectory(filePath);
                return filePath;
            }
        }

        public static  void PlayClick()
        {
            return;
        }

        public static void PlayPop()
        {
            return;
        }

        public static void PlayMechanical()
        {
            return;
        }


        public static void PlayTap()
        {
            return;
        }







        public static  string SoundClick
        {
            get
            {
                return PanSounds.AppPath +  @"\SoundsClick\" + PanSounds.soundClick;

            }
            set
            {
                // Only this setter appends ".wav", so callers pass a bare name: "Beep" yields
                // "…\SoundsClick\Beep.wav". The other setters store the name unchanged.
                PanSounds.soundClick = value + ".wav";
            }

        }

        public static string SoundPop
        {
            get
            {
                return PanSounds.AppPath + @"\SoundsClick\" + PanSounds.soundPop;

            }
            set
            {
                PanSounds.soundPop = value;
            }

        }


        public static  string SoundMechanical
        {
            get
            {
                return PanSounds.AppPath  + @"\Sounds\" + PanSounds.soundMechanical;

            }
            set
            {
                PanSounds.soundMechanical = value;
            }

        }

        public static string SoundTap
        {
            get
            {
                // With the default name this returns the install folder plus "\Sounds\Tap.wav".
                return PanSounds.AppPath + @"\Sounds\" + PanSounds.soundTap;

            }
            set
            {
                PanSounds.soundTap = value;
            }

        }


	}
}
