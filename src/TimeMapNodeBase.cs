using MapMyTime.Classes;
using MapMyTime.Classes.Enums;
using System;
using System.Collections.Generic;

namespace MapMyTime.Classes
{
    /// <summary>
    /// Base class for all nodes
    /// </summary>
    public class TimeMapNodeBase : IObservable<int>
    {
        /// <summary>
        /// Observer for notifying client
        /// </summary>
        protected IObserver<int> _observer;

        #region Node Attributes

        bool _childrenInherit { get; set; } = true;

        float _scale { get; set; } = 1f;

        string _fill { get; set; } = "none";

        string _cssClass { get; set; } = "standardNode";

        bool _autosize { get; set; } = true;

        #endregion

        /// <summary>
        /// Nodes start with autosize, inheritance and scale 1 set by the field initialisers; no
        /// observer is notified during construction because the backing fields are set directly.
        /// </summary>
        public TimeMapNodeBase(float XCoordinate, float YCoordinate, float Height, IObserver<int> Observer, TimeMapNodeTypes NodeType = TimeMapNodeTypes.BigGoal, float Radius = 20f, int FontSizePx = 0)
        {
            _observer = Observer;
            _nodeType = NodeType;
            _xCoordinate = XCoordinate;
            _yCoordinate = YCoordinate;
            _radius = Radius;
            _children = new List<TimeMapNodeBase>();
            // A font size of zero means "use the default", so a caller can never request a 0px
            // font.
            _fontsizepx = FontSizePx == 0 ? Constants.defaultfontsize : FontSizePx;
            _height = Height;
            // Width is sized for about eight characters plus side padding, using the property
            // after _fontsizepx is set; with the default 10px font that is 10*8 + 4 + 6 = 90.
            _width = (fontsizepx * 8) + Constants.textpaddingleftppx + Constants.textpaddingrightppx;
        }

        /// <summary>
        /// The observer passed in here replaces the node's observer; disposing the Unsubscriber
        /// detaches it again.
        /// </summary>
        public IDisposable Subscribe(IObserver<int> observer)
        {
            _observer = observer;
            return new Unsubscriber(this, observer);
        }

        /// <summary>
        /// Call to update observer.  Useful if you have saved an node from a previous session and kept the observer elsewhere e.g. the zoom control.
        /// </summary>
        /// <param name="Observer"></param>
        public void SetObserver(IObserver<int> Observer)
        {
            // Replaces the single observer; later changes are reported only to this one.
            _observer = Observer;
        }

        /// <summary>
        /// Notifies the zoom service that a node has been changed
        /// </summary>
        public void MarkAsChanged()
        {
            // Observers receive only the node id, so they have to read back whatever state they
            // need from the node.
            _observer?.OnNext(_nodeid);
        }

        #region Basic Node Details

        /// <summary>
        /// Node label.  Updating this will update the client label value.
        /// </summary>
        string _name { get; set; }

        public string name
        {
            get { return _name; }
            // Every public setter reports the node id after storing, even when the value is
            // unchanged, so bulk updates raise one notification per property.
            set
            {
                _name = value;
                _observer?.OnNext(_nodeid);
            }
        }


        /// <summary>
        /// Node Id.  Given when passed to the zoom service,
        /// </summary>
        int _nodeid { get; set; }

        /// <summary>
        /// Node Id.  Given when passed to the zoom service,
        /// </summary>
        public int nodeid
        {
            get { return _nodeid; }
            // The notification carries the new id, so the observer never hears the old id of a
            // renumbered node.
            set
            {
                _nodeid = value;
                _observer?.OnNext(_nodeid);
            }
        }

        public bool childrenInherit
        {
            get { return _childrenInherit; }
            set
            {
                _childrenInherit = value;
                _observer?.OnNext(_nodeid);
            }
        }


        /// <summary>
        /// Node Type.  Used to update the CSS Class.
        /// </summary>
        TimeMapNodeTypes _nodeType { get; set; }

        /// <summary>
        /// Node Type.  Used to update the CSS Class.
        /// </summary>
        public TimeMapNodeTypes nodeType
        {
            get { return _nodeType; }
            set
            {
                _nodeType = value;
                _observer?.OnNext(_nodeid);
            }
        }

        #endregion

        #region Dimensions

        /// <summary>
        /// Node coordinates.  Node bubble (SVG circle) will be placed at these coordinates.  The node text (XHTML div) will be placed diagonally to these coordinates.
        /// </summary>
        float _xCoordinate { get; set; }

        public float xCoordinate
        {
            get { return _xCoordinate; }
            set
            {
                _xCoordinate = value;
                _observer?.OnNext(_nodeid);
            }
        }


        /// <summary>
        /// Node coordinates.  Node bubble (SVG circle) will be placed at these coordinates.  The node text (XHTML div) will be placed diagonally to these coordinates.
        /// </summary>
        float _yCoordinate { get; set; }

        public float yCoordinate
        {
            get { return _yCoordinate; }
            set
            {
                _yCoordinate = value;
                _observer?.OnNext(_nodeid);
            }
        }


        float _xTranslate { get; set; }

        public float xTranslate
        {
            get { return _xTranslate; }
            set
            {
                _xTranslate = value;
                _observer?.OnNext(_nodeid);
            }
        }

        float _yTranslate { get; set; }

        public float yTranslate
        {
            get { return _yTranslate; }
            set
            {
                _yTranslate = value;
                _observer?.OnNext(_nodeid);
            }
        }


        /// <summary>
        /// Node Scale.  Scaling factor passed to the client.
        /// </summary>
        public float scale
        {
            get { return _scale; }
            set
            {
                _scale = value;
                _observer?.OnNext(_nodeid);
            }
        }


        /// <summary>
        /// Node Height
        /// </summary>
        float _height { get; set; }

        /// <summary>
        /// Node Height
        /// </summary>
        public float height
        {
            get { return _height; }
            set
            {
                _height = value;
                _observer?.OnNext(_nodeid);
            }
        }


        /// <summary>
        /// Node Width
        /// </summary>
        float _width { get; set; }

        /// <summary>
        /// Node Width
        /// </summary>
        public float width
        {
            get { return _width; }
            set
            {
                _width = value;
                _observer?.OnNext(_nodeid);
            }
        }


        /// <summary>
        /// Node Font Size.
        /// </summary>
        int _fontsizepx { get; set; }

        /// <summary>
        /// Node Font Size.
        /// </summary>
        public int fontsizepx
        {
            get { return _fontsizepx; }
            set
            {
                _fontsizepx = value;
                _observer?.OnNext(_nodeid);
            }
        }


        /// <summary>
        /// Node Radius
        /// </summary>
        float _radius { get; set; }

        /// <summary>
        /// Node Radius
        /// </summary>
        public float radius
        {
            get { return _radius; }
            set
            {
                _radius = value;
                _observer?.OnNext(_nodeid);
            }
        }

        #endregion

        #region Connections

        /// <summary>
        /// Array of points where a link between this node and the parent can attach.
        /// </summary>
        private PointFloat[] _midpointconnections { get; set; }

        public PointFloat[] midpointconnections
        {
            get { return _midpointconnections; }
            set
            {
                _midpointconnections = value;
                _observer?.OnNext(_nodeid);
            }
        }


        /// <summary>
        /// Node fill colour.
        /// </summary>
        public string fill
        {
            get { return _fill; }
            set
            {
                _fill = value;
                _observer?.OnNext(_nodeid);
            }
        }



        /// <summary>
        /// ID of the parent node.  Given when passed to the zoom service.
        /// </summary>
        int _parentNodeId { get; set; }

        /// <summary>
        /// ID of the parent node.  Given when passed to the zoom service.
        /// </summary>
        public int parentNodeId
        {
            get { return _parentNodeId; }
            set
            {
                _parentNodeId = value;
                _observer?.OnNext(_nodeid);
            }
        }


        /// <summary>
        /// This describes which point the link will join to (matches up with the array index of midpointconnections)
        /// </summary>
        int _parentNodeConnection { get; set; }

        /// <summary>
        /// This describes which point the link will join to (matches up with the array index of midpointconnections)
        /// </summary>
        public int parentNodeConnection
        {
            get { return _parentNodeConnection; }
            set
            {
                _parentNodeConnection = value;
                _observer?.OnNext(_nodeid);
            }
        }


        /// <summary>
        /// This describes which point the link will attach to on the node (matches up with the array index of midpointconnections)
        /// </summary>
        int _connection { get; set; }

        /// <summary>
        /// This describes which point the link will attach to on the node (matches up with the array index of midpointconnections)
        /// </summary>
        public int connection
        {
            get { return _connection; }
            set
            {
                _connection = value;
                _observer?.OnNext(_nodeid);
            }
        }


        #endregion

        /// <summary>
        /// Node depth is irrelevent to the back end but is useful for depth inheritance and the client UI.
        /// </summary>
        int _nodedepth { get; set; }

        /// <summary>
        /// Node depth is irrelevent to the back end but is useful for depth inheritance and the client UI.
        /// </summary>
        public int nodedepth
        {
            get { return _nodedepth; }
            set
            {
                _nodedepth = value;
                _observer?.OnNext(_nodeid);
            }
        }


        /// <summary>
        /// The CSS class is used for the UI to provide hierarchial colours based on node depth.
        /// </summary>
        public string cssClass
        {
            get { return _cssClass; }
            set
            {
                _cssClass = value;
                _observer?.OnNext(_nodeid);
            }
        }


        /// <summary>
        /// Node width updates (when a note has increased size due to an additional character or a web link becoming a text link)
        /// </summary>
        public bool autosize
        {
            get { return _autosize; }
            set
            {
                _autosize = value;
                _observer?.OnNext(_nodeid);
            }
        }

        /// <summary>
        /// Node children list.  Used for recursion throughout the code.
        /// </summary>
        List<TimeMapNodeBase> _children { get; set; }

        /// <summary>
        /// Node children list.  Used for recursion throughout the code.
        /// </summary>
        public List<TimeMapNodeBase> children
        {
            get { return _children; }
            // Only derived types can swap the list; others change membership through AddChildNode
            // and RemoveChildNode.
            protected set
            {
                _children = value;
                _observer?.OnNext(_nodeid);
            }
        }

        /// <summary>
        /// This is the x coordinate which defines the proximity boundary.
        /// </summary>
        public float leftProximityRect => _xCoordinate - Constants.defaultwidth;

        /// <summary>
        /// This is the x coordinate which defines the proximity boundary.
        /// </summary>
        public float rightProximityRect => _xCoordinate + _width + Constants.defaultwidth;

        /// <summary>
        /// This is the y coordinate which defines the proximity boundary.
        /// </summary>
        public float topProximityRect => _yCoordinate - Constants.defaultwidth;

        /// <summary>
        /// This is the y coordinate which defines the proximity boundary.
        /// </summary>
        public float bottomProximityRect => _yCoordinate + _height + Constants.defaultwidth;


        public void AddChildNode(TimeMapNodeBase child)
        {
            // The parent is reported even when the child turns out to be a duplicate and is not
            // added.
            _observer?.OnNext(_nodeid);

            // Duplicates are detected by node id, not by reference; a second node with the same id
            // is ignored.
            if (!_children.Exists(x => x._nodeid == child._nodeid))
            {
                // Depth and parent id are set before adding so the child's own notifications
                // already carry the new parent.
                child.nodedepth = (_nodedepth + 1);
                child.parentNodeId = _nodeid;
                children.Add(child);
                // Re-bases the whole moved subtree so every descendant sits one level below its
                // new parent.
                UpdateChildDepths(child);
            }
        }


        /// <summary>
        /// Connection points are indexed 0 top, 1 right, 2 bottom, 3 left; connection and
        /// parentNodeConnection index this array.
        /// </summary>
        public void UpdateMidPointConnections()
        {
            _midpointconnections = new PointFloat[4];
            _midpointconnections[0] = ConnectionPointCalculations.GetTopPoint(_xCoordinate, _yCoordinate, _width);
            _midpointconnections[1] = ConnectionPointCalculations.GetRightPoint(_xCoordinate, _yCoordinate, _width, _height);
            _midpointconnections[2] = ConnectionPointCalculations.GetBottomPoint(_xCoordinate, _yCoordinate, _width, _height);
            _midpointconnections[3] = ConnectionPointCalculations.GetLeftPoint(_xCoordinate, _yCoordinate, _height);
            _observer?.OnNext(_nodeid);
        }


        /// <summary>
        /// Refreshes only top and bottom points, which depend on width; it needs
        /// UpdateMidPointConnections to have created the array first.
        /// </summary>
        public void UpdateWidthMidPointConnections()
        {
            _midpointconnections[0] = ConnectionPointCalculations.GetTopPoint(_xCoordinate, _yCoordinate, _width);
            _midpointconnections[2] = ConnectionPointCalculations.GetBottomPoint(_xCoordinate, _yCoordinate, _width, _height);
            _observer?.OnNext(_nodeid);
        }


        /// <summary>
        /// Recursive walk; deep trees use one stack frame per level.
        /// </summary>
        void UpdateChildDepths(TimeMapNodeBase node)
        {
            foreach (TimeMapNodeBase child in node.children)
            {
                child.nodedepth = (node.nodedepth + 1);
                UpdateChildDepths(child);
            }
        }


        public void RemoveChildNode(TimeMapNodeBase child)
        {
            // Removal is by reference and leaves the child's parentNodeId and depth unchanged;
            // both the parent and the child are reported.
            _children.Remove(child);
            _observer?.OnNext(_nodeid);
            _observer?.OnNext(child.nodeid);
        }

        class Unsubscriber : IDisposable
        {
            TimeMapNodeBase _node;
            IObserver<int> _observer;

            public Unsubscriber(TimeMapNodeBase node, IObserver<int> observer)
            {
                _node = node;
                _observer = observer;
            }

            public void Dispose()
            {
                if (_node._observer == _observer)
                {
                    _node._observer = null;
                }
            }
        }
    }
}
