/*
 * Nine integer scores for one recognition result: orientation, flip detection, five heuristic
 * scores and counts of good and bad dictionary words. Every field sits behind a private property,
 * so these values can be read or set only inside this class.
 */
namespace Welsavex.OCR.Manager
{
    internal class Results
    {
        private int _orientation;

        private int _flipDetect;

        /// <summary>
        /// SC1 to SC5 share their names with the sc1 to sc5 fields of the worker's /done answer.
        /// The Controller stores those on the page status, not here.
        /// </summary>
        private int _heuristicsSC1;

        private int _heuristicsSC2;

        private int _heuristicsSC3;

        private int _heuristicsSC4;

        private int _heuristicsSC5;

        private int _dictionaryLookupGoodWords;

        private int _dictionaryLookupBadWords;

        private int Orientation
        {
            get { return _orientation; }
            set { _orientation = value; }
        }

        private int FlipDetect
        {
            get { return _flipDetect; }
            set { _flipDetect = value; }
        }

        private int HeuristicsSC1
        {
            get { return _heuristicsSC1; }
            set { _heuristicsSC1 = value; }
        }

        private int HeuristicsSC2
        {
            get { return _heuristicsSC2; }
            set { _heuristicsSC2 = value; }
        }

        private int HeuristicsSC3
        {
            get { return _heuristicsSC3; }
            set { _heuristicsSC3 = value; }
        }

        private int HeuristicsSC4
        {
            get { return _heuristicsSC4; }
            set { _heuristicsSC4 = value; }
        }

        private int HeuristicsSC5
        {
            get { return _heuristicsSC5; }
            set { _heuristicsSC5 = value; }
        }

        private int DictionaryLookupGoodWords
        {
            get { return _dictionaryLookupGoodWords; }
            set { _dictionaryLookupGoodWords = value; }
        }

        private int DictionaryLookupBadWords
        {
            get { return _dictionaryLookupBadWords; }
            set { _dictionaryLookupBadWords = value; }
        }
    }
}
