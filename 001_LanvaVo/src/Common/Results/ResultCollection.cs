using System;
using System.Collections.Generic;
using System.Linq;

namespace LanvaVo.Common.Results
{
    /// <summary>
    /// Collects operation results so that a single failed entry marks the whole batch as failed.
    /// </summary>
    public class ResultCollection
    {
        /// <summary>
        /// The public setter lets callers replace the list. If it is set to null, every method
        /// below throws.
        /// </summary>
        public List<IResult> ResultsList { get; set; }

        public ResultCollection()
        {
            ResultsList = new List<IResult>();
        }

        /// <summary>
        /// Zwraca informację, czy wszystkie rezultaty kolekcji zakończyły się sukcesem
        /// </summary>
        public bool IsSuccess() { return !ResultsList.Any(x => !x.IsSuccess()); }

        /// <summary>
        /// Dodaje rezultat do kolekcji
        /// </summary>
        /// <param name="result"></param>
        /// <returns>Zwraca rezultat, do którego dodano odpowiedź</returns>
        public ResultCollection Add(IResult result)
        {
            // Null is accepted here. IsSuccess and AllMessages then throw when they reach that
            // entry.
            ResultsList.Add(result);
            // Returns the same collection so that Add calls can be chained.
            return this;
        }

        /// <summary>
        /// Zwraca listę komunikatów dla wyników spełniających podany <paramref name="resultFilter" />
        /// </summary>
        /// <param name="resultFilter"></param>
        /// <returns></returns>
        public IList<IMessage> AllMessages(Func<IResult, bool> resultFilter)
        {
            var messageList = new List<IMessage>();
            // An empty list yields an empty message list, and IsSuccess on an empty list returns
            // true.
            foreach (var result in ResultsList)
            {
                // The filter must not be null. It is called once per result, in insertion order.
                if (resultFilter(result))
                {
                    // Whatever GetMessage returns, including null, is added unchanged.
                    messageList.Add(result.GetMessage());
                }
            }
            return messageList;
        }
    }

}
