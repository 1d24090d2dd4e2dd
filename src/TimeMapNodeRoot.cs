/*
 * Defines the root of the node tree, adding two colour flags to the base node. Its constructor
 * passes the default height to the base, then reassigns values through the setters, so each
 * assignment notifies the observer.
 */
using MapMyTime.Classes.Enums;
using System;
using System.Collections.Generic;
using static MapMyTime.Classes.Enums.Constants;

namespace MapMyTime.Classes
{
    public class TimeMapNodeRoot : TimeMapNodeBase
    {
        public bool inheritcolours { get; set; } = true;

        public bool defaulttoplevelcolours { get; set; } = true;

        public TimeMapNodeRoot(TimeMapNodeTypes NodeType, float XCoordinate, float YCoordinate, float Radius, IObserver<int> Observer) : base(XCoordinate, YCoordinate, defaultheight, Observer)
        {
            _observer = Observer;
            nodeType = NodeType;
            xCoordinate = XCoordinate;
            yCoordinate = YCoordinate;
            radius = Radius;
            // Replaces the list the base constructor created with a new empty one.
            children = new List<TimeMapNodeBase>();
        }
    }
}
