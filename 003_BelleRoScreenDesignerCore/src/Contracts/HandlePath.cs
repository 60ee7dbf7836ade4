/*
 * Describes a path between the handles named by StartId and EndId, built from a command string and
 * integer data; new paths start visible, and no argument is checked.
 */
using System.Collections.Generic;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
    public class HandlePath
    {
        public HandlePath(string commands, IList<int> data, int startId, int endId)
        {
            Commands = commands;
            Data = data;
            StartId = startId;
            EndId = endId;
            IsVisible = true;
        }

        public string Commands { get; set; }
        public IList<int> Data { get; set; }
        public int EndId { get; set; }
        public bool IsVisible { get; set; }
        public int StartId { get; set; }
       
    }
}
