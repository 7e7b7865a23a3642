/*
 * Holds one song's timing data for a rhythm game. The beat interval and the per-arrow score are
 * worked out once at construction. Two string queues, beat changes and double arrows, are consumed
 * from the front during play and rebuilt from saved copies by Reset.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Cvillian
{
    public class DDRSong
    {
        // Variables that can change depending on song type
        private string songFilePath;
        private float bpm;
        private int totalArrows;
        private float stepScore;
        private float fourthNoteInterval;
        /// <summary>
        /// Until the first Reset, each working queue is the list passed to the constructor. The
        /// Original copies are taken at construction and never changed, so Reset can run any number
        /// of times.
        /// </summary>
        private List<string> beatChanges;
        private List<string> beatChangesOriginal;
        private List<string> doubleArrows;
        private List<string> doubleArrowsOriginal;
        
        public string SongFilePath
        {
            get { return this.songFilePath; }
        }
        public float BPM
        {
            get { return this.bpm; }
        }
        public int TotalArrows
        {
            get { return this.totalArrows; }
        }
        public float StepScore
        {
            get { return this.stepScore; }
        }
        public float FourthNoteInterval
        {
            get { return this.fourthNoteInterval; }
        }
        public List<string> BeatChanges
        {
            get { return this.beatChanges; }
        }
        public List<string> DoubleArrows
        {
            get { return this.doubleArrows; }
        }

        /// <summary>
        /// constructor initializes song
        /// </summary>
        public DDRSong(string songFilePath, float bpm, int totalArrows, List<string> beatChanges,
            List<string> doubleArrows)
        {
            this.songFilePath = songFilePath;
            this.bpm = bpm;
            // Milliseconds per beat, which is 60,000 divided by the tempo. For example, 120 BPM
            // gives 500 ms. A bpm of zero gives float infinity, not an exception.
            this.fourthNoteInterval = (1.0f * (1 / bpm)) * (60.0f * 1000.0f);
            this.totalArrows = totalArrows;
            // Spreads one million points evenly over the arrows, so 250 arrows give 4,000 points
            // per step. With zero arrows the float division gives infinity.
            this.stepScore = 1000000.0f / totalArrows;
            this.beatChanges = beatChanges;
            this.beatChangesOriginal = beatChanges == null ? null : new List<string>(beatChanges);
            this.doubleArrows = doubleArrows;
            this.doubleArrowsOriginal = doubleArrows == null ? null : new List<string>(doubleArrows);
        }

        /// <summary>
        /// Removes the first element of the beatChanges
        /// </summary>
        public void IncrementBeatChange()
        {
            // Throws on an empty queue, and on a null list.
            this.beatChanges.RemoveAt(0);
        }

        /// <summary>
        /// Removes the first element of the doubleArrows
        /// </summary>
        public void IncrementDoubleArrow()
        {
            this.doubleArrows.RemoveAt(0);
        }

        /// <summary>
        /// Resets the elements of the song arrays
        /// </summary>
        public void Reset()
        {
            // Makes fresh copies so that later removals never reach the saved originals. A null
            // original stays null.
            this.beatChanges = this.beatChangesOriginal == null ? null : new List<string>(this.beatChangesOriginal);
            this.doubleArrows = this.doubleArrowsOriginal == null ? null : new List<string>(this.doubleArrowsOriginal);
        }
    }
}
