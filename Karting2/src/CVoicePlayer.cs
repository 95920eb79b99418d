/*
 * Plays race announcer clips by name through the sound player. Place announcements cover places 1
 * to 8 and say nothing for other values. Respawn announcements rotate between two clips using a
 * counter kept per instance.
 */
using Engine.Audio.API;
using Engine.Games.Racing;

namespace Karting2
{
    public class CVoicePlayer : IVoicePlayer
    {
        /// <summary>
        /// Counts respawn announcements for the lifetime of this instance and is never reset.
        /// </summary>
        private int mRespawnCounter;

        public CVoicePlayer()
        {
            mRespawnCounter = 0;
        }

        private void Play(string voiceName)
        {
            SoundPlayer.PlaySound(voiceName);
        }

        public void PlayFinalLapVoice()
        {
            Play("FinalLap");
        }

        public void PlayTargetReachedVoice()
        {
            Play("TargetReached");
        }

        public void PlayFinalPlaceVoice(int place)
        {
            switch (place)
            {
                case 1: Play("1stPlace"); break;
                case 2: Play("2ndPlace"); break;
                case 3: Play("3rdPlace"); break;
                case 4: Play("4thPlace"); break;
                case 5: Play("5thPlace"); break;
                case 6: Play("6thPlace"); break;
                case 7: Play("7thPlace"); break;
                case 8: Play("8thPlace"); break;
                default: break;
            }
        }

        public void PlayRespawnVoice()
        {
            ++mRespawnCounter;
            // Every third respawn plays GetBackInTheRace and the rest play OhNo: counts 1 and 2
            // give OhNo, and 3 gives GetBackInTheRace.
            Play((mRespawnCounter % 3 == 0) ?
                "GetBackInTheRace" : "OhNo");
        }
    }
}
