/*
 * A serializable message pairing a source string and any body object with a three-way outcome.
 */
using System;

namespace Welsavex.Communications
{
    [Serializable]
    public class PipeMessage
    {
        public string _source;
        /// <summary>
        /// Serializing the message also requires this body's runtime type to be serializable.
        /// </summary>
        public object _body;
        public Outcome _outcome;

        public PipeMessage(string source, object body, Outcome value)
        {
            _source = source;
            _body = body;
            _outcome = value;
        }
    }

    public enum Outcome
    {
        Success,
        Failure,
        Exception
    }
}
