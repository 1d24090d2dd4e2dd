/*
 * Holds a map of rectangular nodes as a static tree and does the layout arithmetic for a
 * JavaScript front end, which reaches it through the JSInvokable methods. Every node lives in
 * _nodeDictionary under its id, with the root at 0. Most edits run the same steps: set coordinates
 * or size, refresh the node's midpoints, recompute which side of the node and of its parent the
 * link uses, then upsert the node into the interval tree that answers nearest-node queries. New
 * nodes are centred on the mouse, snapped into a row or column with siblings on the same side of
 * the parent, pushed off overlaps and given a colour; keyboard navigation, re-parenting, deletion
 * and JSON load and save work on the same shared state. Side numbers 0, 1, 2 and 3 are the
 * smaller-y, larger-x, larger-y and smaller-x edges of a node, and constructing another instance
 * replaces the dictionary and observer used by every static method.
 */
using MapMyTime.Classes.Structs;
using MapMyTime.Classes.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MapMyTime.Interfaces;
using Microsoft.JSInterop;

namespace MapMyTime.Classes
{
    /// <summary>
    /// The constructor and two id helpers are the only instance members; everything else is static
    /// and shares the fields below, which JavaScript can call by assembly and method name without
    /// holding an object reference.
    /// </summary>
    public class TimeMapMaster
    {
        /// <summary>
        /// Next id to hand out: AddNode assigns it and then increments it, and LoadFromJson and
        /// ClearMap set it to one past the highest id in use.
        /// </summary>
        private static int _nodeId = 0;
        /// <summary>
        /// Largest nodedepth seen; AddNode only raises it, LoadFromJson resets it to 1 and
        /// recomputes it from the loaded tree, and ClearMap resets it to 1.
        /// </summary>
        private static int _treeDepth = 1;
        /// <summary>
        /// Height reported from JavaScript for a node; CreateNewNavigationNode uses it to centre a
        /// node that does not exist yet above or below its source.
        /// </summary>
        private static float _calculatednodeheight = Constants.defaultheight;
        /// <summary>
        /// Every node by id, root under 0; indexing with an unknown id throws KeyNotFoundException,
        /// and none of the methods here catch it.
        /// </summary>
        private static Dictionary<int, TimeMapNodeBase> _nodeDictionary;
        /// <summary>
        /// Spatial index over node rectangles for nearest-node lookups; UpdateNodeProximityMap
        /// never upserts the root into it.
        /// </summary>
        private static ITwoDIntervalTree _twoDIntervalTree;
        private static TimeMapNodeRoot _rootNode;
        /// <summary>
        /// Colour strings built from the BaseColours names; their order is the rotation used for
        /// children of the root and the search order in GetNodeFill.
        /// </summary>
        private static string[] _baseColours;
        /// <summary>
        /// Collects ids of changed nodes for GetChangedNodeSet; AddNode clears it first, so after
        /// an add it holds only what changed since that add began.
        /// </summary>
        private static INodeObserver _nodeObserver;

        public TimeMapMaster(ITwoDIntervalTree IntervalTree, INodeObserver NodeObserver)
        {
            // The dictionary and observer must exist before AddNode, which builds the root because
            // the dictionary is still empty.
            _nodeDictionary = new Dictionary<int, TimeMapNodeBase>();
            _nodeObserver = NodeObserver;
            // Adding the root touches neither _baseColours nor the tree, since
            // UpdateNodeProximityMap skips id 0, which is why both can be assigned afterwards;
            // every later AddNode needs both.
            AddNode(new float[] { Constants.rootNodeX, Constants.rootNodeY }, 0, Constants.defaultheight); //QUESTION: Embed logic in class to allow scalable root node logic instead?
            _baseColours = Enum.GetNames(typeof(BaseColours));
            for (var i = 0; i < _baseColours.Length; i++)
            {
                // C# identifiers cannot contain '#', and each Z in a name becomes '#' here, giving
                // the strings that node fills are compared against.
                _baseColours[i] = _baseColours[i].Replace("Z", "#");
            }

            _twoDIntervalTree = IntervalTree;
        }

        [JSInvokable]
        public static Task<string> AddNewNodeAsync(float[] mousecoordinates, int parentNodeid, float height)
        {
            // The whole node is serialized with Json.NET, so the caller gets its id, final
            // position, fill and link sides after alignment.
            var returnnode = AddNode(mousecoordinates, parentNodeid, height);
            return Task.FromResult(JsonConvert.SerializeObject(returnnode));
        }

        [JSInvokable]
        public static void SetCalculatedNodeHeight(float calculatednodeheight)
        {
            // Only CreateNewNavigationNode reads this value.
            _calculatednodeheight = calculatednodeheight;
        }

        [JSInvokable]
        public static Task<int[]> GetChangedNodeSet()
        {
            // ToArray copies the set, so later changes to the observer do not alter the returned
            // array.
            return Task.FromResult(_nodeObserver.GetChangedNodeSet().ToArray());
        }

        [JSInvokable]
        public static void ClearChangedNodeSet()
        {
            _nodeObserver.ClearChangedNodeSet();
        }

        /// <summary>
        /// Creates a node centred on mousecoordinates under parentnodeid, or the root when the
        /// dictionary is empty, and returns it after placing, colouring and indexing it. The parent
        /// must already be in _nodeDictionary.
        /// </summary>
        public static TimeMapNodeBase AddNode(float[] mousecoordinates, int parentnodeid, float height)
        {
            ClearChangedNodeSet();
            TimeMapNodeBase newnode;

            if (_nodeDictionary.Count == 0)
            {
                // The root is built from the raw point with a fixed 20 and no centring; the height
                // argument is not passed to it.
                _rootNode = new TimeMapNodeRoot(TimeMapNodeTypes.BigGoal, mousecoordinates[0], mousecoordinates[1], 20, _nodeObserver);
                newnode = _rootNode;
            }
            else
            {
                // Other nodes are centred on the point: left = x - defaultwidth / 2 and top = y -
                // height / 2, so a click at y 200 with height 40 gives a top of 180.
                newnode = new TimeMapNodeBase(mousecoordinates[0] - Constants.defaultwidth / 2, mousecoordinates[1] - height / 2, height, _nodeObserver);
            }

            _nodeObserver.Subscribe(newnode);

            // Post-increment: the node takes the current counter and the counter moves on to the
            // next free id.
            newnode.nodeid = _nodeId++;
            newnode.name = newnode.nodeid == 0 ? "MapMyTime" : Constants.defaultnodetext;

            newnode.parentNodeId = parentnodeid;

            if (newnode.nodeid == 0)
            {
                newnode.nodedepth = 0;
            }
            else
            {
                if (newnode.parentNodeId == 0)
                {
                    // Children of the root never pass colours down and take the base colour after
                    // the fill of the root's last child; with no children the search starts from
                    // the last colour and wraps to index 0. A last fill that is not a base colour
                    // gives -1 from FindIndex and also lands on index 0. For colours a, b, c, a
                    // last child with b gives c, and c wraps to a.
                    newnode.childrenInherit = false;
                    var basecolourix = Array.FindIndex(_baseColours, x => x == (_rootNode.children.Count() > 0 ? _rootNode.children.Last().fill : _baseColours[_baseColours.Length - 1]));
                    newnode.fill = _baseColours[basecolourix == _baseColours.Length - 1 ? 0 : basecolourix + 1];
                }
                // The node joins its parent's children here but enters _nodeDictionary only at the
                // end, so the sibling and fill lookups below see it among the children yet never
                // fetch it by id.
                _nodeDictionary[newnode.parentNodeId].AddChildNode(newnode);
                newnode.nodedepth = _nodeDictionary[newnode.parentNodeId].nodedepth + 1;
            }

            // Midpoints are set for the centred position; the alignment steps below refresh them
            // again whenever they move the node.
            newnode.UpdateMidPointConnections();

            if (newnode.nodeid > 0) //Root node does not participate in this logic
            {
                // Sides are chosen first because the alignment switch branches on node.connection.
                UpdateConnectionPoints(newnode);

                // Children of the root keep their rotation colour and skip alignment; their side
                // toward the root is fixed by GetConnectionPointsToParent.
                if (newnode.parentNodeId > 0) //Root node does not participate in this logic
                {
                    UpdatePositionToAlignWithSiblingsAndPreventOverlap(mousecoordinates, newnode);
                    // Fill is chosen after alignment because GetNodeFill orders siblings by the
                    // aligned coordinate.
                    newnode.fill = GetNodeFill(newnode);
                }

            }

            // Added only now, once id, position and sides are settled.
            _nodeDictionary.Add(newnode.nodeid, newnode);

            if (newnode.nodedepth > _treeDepth)
            {
                _treeDepth = newnode.nodedepth;
            }

            // Skips the root, so the constructor's first call runs before any interval tree is
            // assigned.
            UpdateNodeProximityMap(newnode); //Surely should only happen for nodes with child connections? Don't hard code - but structure relating to dimension recalcs in mind..

            return newnode; //QUESTION: Do we need this? See AddNewNodeAsync for example
        }

        /// <summary>
        /// Picks the fill for a node whose parent is not the root. A parent that passes colours
        /// down gives its own fill. The only child on its side takes the first base colour not used
        /// by the parent or any of its children. Any other node copies a neighbour in its sorted
        /// sibling row or column.
        /// </summary>
        private static string GetNodeFill(TimeMapNodeBase node)
        {
            var parentnode = _nodeDictionary[node.parentNodeId];
            if (parentnode.childrenInherit || parentnode.nodeid == 0)
                return parentnode.fill;

            var siblingstosortedlist = GetSortedSiblings(node);

            if (siblingstosortedlist.Count == 1)
            {
                // Covers children on every side, including the new node's own current fill, since
                // it is already in the parent's children.
                var takensiblingcolours = parentnode.children.Select(x => x.fill).Distinct().ToList();
                takensiblingcolours.Add(parentnode.fill);
                foreach (var colour in _baseColours)
                    if (!takensiblingcolours.Contains(colour))
                        return colour;

                // When every base colour is taken, the index cycles with the child count: four
                // colours and five children give index 1.
                return _baseColours[parentnode.children.Count() % _baseColours.Count()];
            }
            // The new node is in the sorted list, so position is its own index; it copies the next
            // sibling's fill, or the previous one's when it is last. With keys 50, 200 and 350 and
            // the new node at 350, it takes the fill of the node at 200.
            var position = siblingstosortedlist.IndexOfKey(GetCoordinateKey(node));

            return position == siblingstosortedlist.Count - 1 ? _nodeDictionary[siblingstosortedlist.Values[position - 1]].fill : _nodeDictionary[siblingstosortedlist.Values[position + 1]].fill;
        }

        private static HashSet<int> GetSiblingNodeIds(TimeMapNodeBase node)
        {
            // Other children of the same parent attached on the same side; the node itself is
            // excluded by id.
            return new HashSet<int>(_nodeDictionary[node.parentNodeId].children.Where(x => x.connection == node.connection && x.nodeid != node.nodeid).Select(x => x.nodeid));
        }

        private static HashSet<int> GetChildSiblingNodeIds(TimeMapNodeBase node, int connection)
        {
            // Like GetSiblingNodeIds but for a chosen side, used to find the group a node could
            // join.
            return new HashSet<int>(_nodeDictionary[node.parentNodeId].children.Where(x => x.connection == connection && x.nodeid != node.nodeid).Select(x => x.nodeid));
        }

        /// <summary>
        /// Snaps a new node into the row or column of its closest sibling on the same side when the
        /// mouse is not far toward the parent, then pushes it clear of that sibling; a node with no
        /// siblings on its side is only pushed off its parent.
        /// </summary>
        private static void UpdatePositionToAlignWithSiblingsAndPreventOverlap(float[] mousecoordinates, TimeMapNodeBase node)
        {
            var siblingnodeset = GetSiblingNodeIds(node);

            if (siblingnodeset.Count() > 0)
            {
                // Closest by distance from the mouse to each sibling's rectangle; with a single
                // sibling that sibling is used directly.
                var closestsibling = _nodeDictionary[GetNearestNodeIdFromHash(siblingnodeset, siblingnodeset.First(), mousecoordinates[0], mousecoordinates[1])];

                switch (node.connection)
                {
                    // Side 0 faces a parent at smaller y, so the node sits at larger y and joins
                    // the sibling's row by sharing its top, unless the mouse is more than
                    // defaultnodeseperation above that top. With the sibling's top at 200, a mouse
                    // y of 200 - defaultnodeseperation or less leaves the node where it was.
                    case 0 when mousecoordinates[1] > closestsibling.yCoordinate - Constants.defaultnodeseperation: //QUESTION: Parent inheritance? FIX: >> Why not parent check here, seems more natural
                        node.yCoordinate = closestsibling.yCoordinate;
                        PreventOverlap(closestsibling, node);
                        break;
                    // Mirror of side 0 for nodes at smaller y: bottoms are aligned by setting top
                    // = sibling top + sibling height - own height.
                    case 2 when mousecoordinates[1] < closestsibling.yCoordinate + Constants.defaultnodeseperation + closestsibling.height:
                        node.yCoordinate = closestsibling.yCoordinate + closestsibling.height - node.height;
                        PreventOverlap(closestsibling, node);
                        break;
                    // Side 3 faces a parent at smaller x, so left edges are aligned; side 1 below
                    // aligns right edges in the same way.
                    case 3 when mousecoordinates[0] > closestsibling.xCoordinate - Constants.defaultnodeseperation:
                        node.xCoordinate = closestsibling.xCoordinate;
                        PreventOverlap(closestsibling, node);
                        break;
                    case 1 when mousecoordinates[0] < closestsibling.xCoordinate + Constants.defaultnodeseperation + closestsibling.width:
                        node.xCoordinate = closestsibling.xCoordinate + closestsibling.width - node.width;
                        PreventOverlap(closestsibling, node);
                        break;
                    // When a guard fails the node keeps its mouse-centred position and no overlap
                    // check runs.
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        break;
                    default:
                        NewNodePreventParentOverlap(node, mousecoordinates);
                        break;
                }
            }
            else
            {
                NewNodePreventParentOverlap(node, mousecoordinates);
            }

        }

        private static void PreventOverlap(TimeMapNodeBase closestSibling, TimeMapNodeBase newNode)
        {
            // Only the new node moves; the sibling never changes.
            NewNodePreventSiblingOverlap(closestSibling, newNode);
            newNode.UpdateMidPointConnections();
        }

        private static void NewNodePreventSiblingOverlap(TimeMapNodeBase siblingNode, TimeMapNodeBase newNode)
        {
            if (OverlappingNodes(siblingNode, newNode))
            {
                // A node on side 0 or 2 sits in a row with its siblings and is pushed sideways in
                // x; on side 1 or 3 they form a column and it is pushed in y.
                if (newNode.connection == 0 || newNode.connection == 2)
                {
                    UpdateXOverlap(siblingNode, newNode);

                }
                else
                {
                    UpdateYOverlap(siblingNode, newNode);
                }
            }
        }

        private static void NewNodePreventParentOverlap(TimeMapNodeBase newChildNode, float[] mousecoordinates)
        {
            // The root as parent is skipped. The push axis comes from the bearing of the mouse
            // seen from the parent's centre, not from the node's current side: sector 0 or 2 moves
            // it in y, otherwise in x.
            var parentnode = _nodeDictionary[newChildNode.parentNodeId];
            if (parentnode.nodeid > 0 && OverlappingNodes(parentnode, newChildNode))
            {

                var parentmidpoint = new PointFloat(parentnode.xCoordinate + parentnode.width / 2, parentnode.yCoordinate + parentnode.height / 2);
                var mousemidpoint = new PointFloat(mousecoordinates[0], mousecoordinates[1]);

                var sector = GetSector(GetBearing(parentmidpoint, mousemidpoint));

                if (sector == 0 || sector == 2)
                {
                    UpdateYOverlap(parentnode, newChildNode);
                }
                else
                {
                    UpdateXOverlap(parentnode, newChildNode);
                }
                // The push can change which edge faces the parent, so midpoints and then sides are
                // recomputed.
                newChildNode.UpdateMidPointConnections();
                UpdateConnectionPoints(newChildNode);
            }
        }

        /// <summary>
        /// Maps a bearing in degrees to a side number using four 90-degree sectors centred on 90,
        /// -90, 0 and 180. On the boundaries 45 gives 0 and -45 gives 2, while 135 and -135 both
        /// fall through to 1.
        /// </summary>
        private static int GetSector(double bearing)
        {
            if (bearing >= 45 && bearing < 135)
                return 0;
            if (bearing <= -45 && bearing > -135)
                return 2;
            if (bearing < 45 && bearing > -45)
                return 3;
            //bearing <= -135 && bearing >= 135
            return 1;
        }

        private static double GetBearing(PointFloat origin, PointFloat target)
        {
            // Angle of the vector from origin to target via Atan2, in degrees from -180 to 180; a
            // target at larger y with the same x gives 90.
            return Math.Atan2(target.y - origin.y, target.x - origin.x) * (180 / Math.PI);
        }

        private static void UpdateXOverlap(TimeMapNodeBase overlappedNode, TimeMapNodeBase newNode)
        {
            // Places newNode beside the overlapped node with a gap of defaultnodeseperation: to
            // its right when newNode's left edge is further right, otherwise to its left,
            // including when both left edges are equal. With the other node at x 100 and width
            // 150, a new node at x 120 moves to 250 + defaultnodeseperation.
            newNode.xCoordinate = newNode.xCoordinate > overlappedNode.xCoordinate ? overlappedNode.xCoordinate + overlappedNode.width + Constants.defaultnodeseperation : overlappedNode.xCoordinate - newNode.width - Constants.defaultnodeseperation;
        }

        private static void UpdateYOverlap(TimeMapNodeBase overlappedNode, TimeMapNodeBase newNode)
        {
            // Same rule along y, using the heights.
            newNode.yCoordinate = newNode.yCoordinate > overlappedNode.yCoordinate ? overlappedNode.yCoordinate + overlappedNode.height + Constants.defaultnodeseperation : overlappedNode.yCoordinate - newNode.height - Constants.defaultnodeseperation;
        }

        [JSInvokable]
        public static Task UpdateProximityMapAsync(int[] nodeids)
        {
            // Rebuilds the whole interval tree when more than 15% of nodes changed and otherwise
            // upserts each one; the double cast keeps integer division from truncating the ratio
            // to 0. With 100 nodes, 16 ids trigger a rebuild and 15 do not.
            if ((double)nodeids.Length / _nodeDictionary.Count > .15)
            {
                _twoDIntervalTree.LoadNodeDictionary(_nodeDictionary);
            }
            else
            {
                foreach (var id in nodeids)
                {
                    // An unknown id throws here; the root id is accepted but not indexed.
                    UpdateNodeProximityMap(_nodeDictionary[id]);
                }
            }

            return Task.CompletedTask;
        }

        private static void UpdateNodeProximityMap(TimeMapNodeBase node)
        {
            if (node.nodeid > 0)
            {
                _twoDIntervalTree.UpsertNode(node);
            }
        }

        public static async Task RemoveProximityMapNodes(int[] nodeids)
        {
            // Runs the removal on the thread pool and completes when it finishes.
            await Task.Run(() => _twoDIntervalTree.RemoveNodes(nodeids));
        }

        private static bool OverlappingNodes(TimeMapNodeBase node1, TimeMapNodeBase node2)
        {
            // Strict comparisons, so rectangles that only share an edge are not overlapping: a
            // node ending at x 250 and one starting at 250 are apart.
            return node2.xCoordinate + node2.width > node1.xCoordinate && node2.xCoordinate < node1.xCoordinate + node1.width && node2.yCoordinate + node2.height > node1.yCoordinate && node2.yCoordinate < node1.yCoordinate + node1.height;
        }

        private static bool Overlapping(float rectXleft, float rectXright, float rectYtop, float rectYbottom, TimeMapNodeBase evaluationnode)
        {
            return evaluationnode.xCoordinate + evaluationnode.width + Constants.defaultwidth > rectXleft && evaluationnode.xCoordinate - Constants.defaultwidth < rectXright && evaluationnode.yCoordinate + evaluationnode.height + Constants.defaultwidth > rectYtop && evaluationnode.yCoordinate - Constants.defaultwidth < rectYbottom;
        }

        [JSInvokable]
        public static async Task<string[]> UpdateNodeDimensionsAsync(NodeDimensions[] nodes, bool updateTheProximityMap)
        {
            // Applies every new size first and only then recomputes sides, so each side
            // calculation sees the final size of both a node and its parent in the same batch.
            // Returns JSON location details for every node whose sides were recomputed: the listed
            // nodes and their direct children.
            var nodeswithrecalculatedconnectionpoints = new HashSet<int>();

            foreach (var nodedimensions in nodes)
            {
                var node = _nodeDictionary[nodedimensions.nodeid];
                node.autosize = nodedimensions.autosize;

                UpdateNodeDimensions(node, nodedimensions.height, nodedimensions.width);

                if (updateTheProximityMap)
                {
                    UpdateNodeProximityMap(node);
                }
            }

            foreach (var nodedimensions in nodes)
            {
                // The union keeps one entry for a node reached both as a listed node and as a
                // child.
                nodeswithrecalculatedconnectionpoints.UnionWith(await RecalculateConnectionPointsAsync(_nodeDictionary[nodedimensions.nodeid]));
            }

            // Entries follow HashSet enumeration order, not the order of the input.
            var originalnodedetails = new string[nodeswithrecalculatedconnectionpoints.Count];
            var i = 0;
            foreach (var id in nodeswithrecalculatedconnectionpoints)
            {
                originalnodedetails[i] = JsonConvert.SerializeObject(GetNodeLocationDetails(_nodeDictionary[id]));
                i++;
            }

            return originalnodedetails;
        }

        private static void UpdateNodeDimensions(TimeMapNodeBase node, float height, float width)
        {
            node.height = height;
            node.width = width;
            node.UpdateMidPointConnections();
        }

        /// <summary>
        /// Recomputes this node's own sides after the height change, but not those of its children.
        /// </summary>
        [JSInvokable]
        public static void UpdateHeight(int nodeid, float height)
        {
            var node = _nodeDictionary[nodeid];
            node.height = height;
            node.UpdateMidPointConnections();
            UpdateImpactedNode(node.nodeid, node.xCoordinate, node.yCoordinate, false);
        }

        /// <summary>
        /// Only the width midpoints are refreshed and sides are not recomputed; the returned
        /// details carry the current sides and link endpoints.
        /// </summary>
        [JSInvokable]
        public static NodeLocationDetails UpdateWidth(int nodeid, float width)
        {
            var node = _nodeDictionary[nodeid];
            node.width = width;
            node.UpdateWidthMidPointConnections();
            return GetNodeLocationDetails(node);
        }

        [JSInvokable]
        public static Task<int[]> ReturnNodesToChangeAsync(int nodeid)
        {
            // Lists the node and every descendant reached through nodes that pass colours down,
            // children before parents. For A passing down to B, where B does not pass down to C,
            // the result is B then A.
            var nodestochange = new List<int>();
            CreateNodeChangeList(nodestochange, _nodeDictionary[nodeid]);
            return Task.FromResult(nodestochange.ToArray());
        }

        private static void CreateNodeChangeList(List<int> nodestochange, TimeMapNodeBase node)
        {
            if (node.childrenInherit)
            {
                foreach (var child in node.children)
                {
                    CreateNodeChangeList(nodestochange, child);
                }
            }

            nodestochange.Add(node.nodeid);
        }

        [JSInvokable]
        public static void UpdateInheritFlag(int nodeid, bool inherit)
        {
            _nodeDictionary[nodeid].childrenInherit = inherit;
        }

        [JSInvokable]
        public static void UpdateAutosizeFlag(int nodeid, bool autosize)
        {
            _nodeDictionary[nodeid].autosize = autosize;
        }

        [JSInvokable]
        public static Task UpdateNodeColourAsync(int[] nodeids, string rgbColour)
        {
            // Sets the fill only on the listed ids; descendants change only if they are listed
            // too.
            foreach (var id in nodeids)
            {
                _nodeDictionary[id].fill = rgbColour;
            }

            return Task.CompletedTask;
        }

        [JSInvokable]
        public static Task UpdateFontSizeAsync(int[] nodeids, int fontsize)
        {
            foreach (var id in nodeids)
            {
                _nodeDictionary[id].fontsizepx = fontsize;
            }

            return Task.CompletedTask;
        }

        private static PointFloat[] GetLinkEndpoints(TimeMapNodeBase impactedNode)
        {
            // The node's midpoint on its own link side and the parent's midpoint on the matching
            // side, the two ends of the link between them.
            var endpoints = new PointFloat[2];
            endpoints[0] = impactedNode.midpointconnections[impactedNode.connection];
            endpoints[1] = _nodeDictionary[impactedNode.parentNodeId].midpointconnections[impactedNode.parentNodeConnection];

            return endpoints;
        }

        private static async Task<HashSet<int>> RecalculateConnectionPointsAsync(TimeMapNodeBase changednode)
        {
            // For a node whose parent is not the root, its own sides are recomputed; a child of
            // the root, or the root itself, is just reported. Every direct child is then
            // recomputed, since its bearing to this node depends on this node's size. Each task is
            // already complete, so WhenAll returns at once.
            var nodeswithrecalculatedconnectionpoints = new HashSet<int>();

            if (changednode.parentNodeId != 0) //This should never be 0 anyway //QUESTION: Why do we call this when changed node is roon?
            {
                nodeswithrecalculatedconnectionpoints.Add(await UpdateConnectionPointsAsync(changednode));
            }
            else
            {
                nodeswithrecalculatedconnectionpoints.Add(changednode.nodeid);
            }

            var childrennodes = changednode.children.Select(async child =>
                                                                {
                                                                    return await UpdateConnectionPointsAsync(child);
                                                                });

            var results = await Task.WhenAll(childrennodes);
            nodeswithrecalculatedconnectionpoints.UnionWith(results);

            return nodeswithrecalculatedconnectionpoints;
        }

        [JSInvokable]
        public static string[] RecalculateMovedNodeLinks(int nodeid, float newXcoord, float newYcoord)
        {
            // Moves the node and then re-sides each direct child, whose bearing to the moved node
            // has changed; deeper descendants keep their relation to their own parents. The first
            // string is the moved node's details, followed by one per child.
            var returnnodedetailslist = new List<string> { JsonConvert.SerializeObject(UpdateImpactedNode(nodeid, newXcoord, newYcoord, true)) };

            foreach (var node in _nodeDictionary[nodeid].children)
            {
                UpdateConnectionPoints(node);
                returnnodedetailslist.Add(JsonConvert.SerializeObject(GetNodeLocationDetails(node)));
            }

            return returnnodedetailslist.ToArray();

        }

        public static NodeLocationDetails UpdateImpactedNode(int impactedNodeID, float newXcoord, float newYcoord, bool nodeHasMoved)
        {
            // Sides are always recomputed; coordinates and midpoints change only when
            // nodeHasMoved, which UpdateHeight passes as false to keep the stored position.
            var node = _nodeDictionary[impactedNodeID];

            if (nodeHasMoved)
            {
                node.xCoordinate = newXcoord;
                node.yCoordinate = newYcoord;
                node.UpdateMidPointConnections();
            }

            UpdateConnectionPoints(node);

            return GetNodeLocationDetails(node);
        }

        private static NodeLocationDetails GetNodeLocationDetails(TimeMapNodeBase node)
        {
            return new NodeLocationDetails(node.nodeid, node.xCoordinate, node.yCoordinate, node.connection, node.parentNodeConnection, node.midpointconnections, GetLinkEndpoints(node));
        }

        //QUESTION: Not sure all these await tasks (which are CPU bound) even run async - but as task is being carried out as side effect of
        //task of updating a node they could. Is there possibility of results arriving out of synch if so?

        private static Task<int> UpdateConnectionPointsAsync(TimeMapNodeBase node)
        {
            // Same work as UpdateConnectionPoints, done synchronously; the id is wrapped in a
            // completed task so callers can collect it with WhenAll.
            var connectionPoints = GetConnectionPointsToParent(node);
            SetConnectionPoints(node, connectionPoints[1], connectionPoints[0]);
            return Task.FromResult(node.nodeid);
        }

        public static void UpdateConnectionPoints(TimeMapNodeBase node)
        {
            // GetConnectionPointsToParent returns the node side first and the parent side second,
            // so the two are passed swapped into SetConnectionPoints.
            var connectionPoints = GetConnectionPointsToParent(node);
            SetConnectionPoints(node, connectionPoints[1], connectionPoints[0]);
        }

        /// <summary>
        /// Chooses link sides from the bearing of the parent's centre seen from the child's centre.
        /// A child of the root always gets sector 2, linking by its own side 0 to the root's side
        /// 2.
        /// </summary>
        private static int[] GetConnectionPointsToParent(TimeMapNodeBase node)
        {
            if (node.parentNodeId == 0)
            {
                return GetConnectionPointsFromSector(2);
            }

            var parentnode = _nodeDictionary[node.parentNodeId];

            var parentmidpoint = new PointFloat((parentnode.xCoordinate + parentnode.width / 2), (parentnode.yCoordinate + parentnode.height / 2));
            var childmidpoint = new PointFloat((node.xCoordinate + node.width / 2), (node.yCoordinate + node.height / 2));

            var bearing = GetBearing(childmidpoint, parentmidpoint);

            // A parent centred 100 units to the right of the child and level with it gives bearing
            // 0 and sector 3: the parent links by side 3 and the child by side 1.
            var sector = GetSector(bearing);

            // The primary sector is kept when the child's centre lies within the parent's span
            // across that direction, or when it is the parent's only child.
            if (IsNodeInHotZone(parentnode, childmidpoint, sector) || parentnode.children.Count == 1)
            {
                return GetConnectionPointsFromSector(sector);
            }

            // Otherwise the perpendicular sector toward the parent's side is tried; siblings
            // already attached there have its inverse as their own side. The node joins that group
            // only when the nearest of them, measured from this node's centre, lines up with it in
            // IsNodeSibling.
            var secondarysector = GetSecondSector(sector, bearing);

            var siblingnodeswithconnections = GetChildSiblingNodeIds(node, InverseDirection(secondarysector));

            if (siblingnodeswithconnections.Count == 0)
            {
                return GetConnectionPointsFromSector(sector);
            }

            //QUESTION: Find nearest to rough point of intersection of sectors - don't use mouse coordintes as few users will consistently perfectly align new nodes even with the feedback in UI
            var nearestnodeid = GetNearestNodeIdFromHash(siblingnodeswithconnections, node);
            if (IsNodeSibling(nearestnodeid, node, secondarysector, sector))
            {
                return GetConnectionPointsFromSector(secondarysector);
            }
            else
            {
                return GetConnectionPointsFromSector(sector);
            }
        }

        /// <summary>
        /// Decides whether potentialsibling lines up with the reference node's group on side
        /// refnodesector. Equal sectors count and opposite sectors never do. For a column group on
        /// side 3 or 1, the node's centre x must lie within the reference node's width, and its gap
        /// to the reference node in y must be at most twice defaultnodeseperation.
        /// </summary>
        private static bool IsNodeSibling(int refnodeid, TimeMapNodeBase potentialsibling, int refnodesector, int siblingsector)
        {
            //if its not in the same direction from the parent it is not a sibling
            if (refnodesector == siblingsector)
            {
                return true;
            }

            if (InverseDirection(refnodesector) == siblingsector)
            {
                return false;
            }

            var referencenode = _nodeDictionary[refnodeid];

            var potentialsiblingmidpointx = potentialsibling.xCoordinate + potentialsibling.width / 2;
            var potentialsiblingmidpointy = potentialsibling.yCoordinate + potentialsibling.height / 2;

            if (refnodesector == 3 || refnodesector == 1)
            {
                if (potentialsiblingmidpointx >= referencenode.xCoordinate && potentialsiblingmidpointx <= referencenode.xCoordinate + referencenode.width)
                {
                    switch (siblingsector)
                    {
                        case 0:
                            // With the reference top at 300, a node whose bottom is at 300 - 2 ×
                            // defaultnodeseperation still counts; one any higher does not.
                            if (potentialsibling.yCoordinate + potentialsibling.height < referencenode.yCoordinate - Constants.defaultnodeseperation * 2)
                            {
                                return false;
                            }

                            break;
                        default:
                            if (potentialsibling.yCoordinate > referencenode.yCoordinate + referencenode.height + Constants.defaultnodeseperation * 2)
                            {
                                return false;
                            }
                            break;
                    }

                    return true;
                }

                return false;
            }

            //refnodesector must equal 0 || 2;
            if (potentialsiblingmidpointy >= referencenode.yCoordinate && potentialsiblingmidpointy <= referencenode.yCoordinate + referencenode.height)
            {
                // Mirror case for a row group on side 0 or 2: the centre y must lie within the
                // reference node's height, and the gap in x on the node's side may be at most
                // twice defaultnodeseperation.
                switch (siblingsector)
                {
                    case 3:
                        if (potentialsibling.xCoordinate + potentialsibling.width < referencenode.xCoordinate - Constants.defaultnodeseperation * 2)
                        {
                            return false;
                        }

                        break;
                    default:
                        if (potentialsibling.xCoordinate > referencenode.xCoordinate + referencenode.width + Constants.defaultnodeseperation * 2)
                        {
                            return false;
                        }

                        break;
                }

                return true;
            }

            return false;
        }

        private static int[] GetConnectionPointsFromSector(int childssector)
        {
            // Child side first, parent side second: the parent links on the sector facing the
            // child and the child on the opposite edge, so sector 0 gives 2 and 0.
            var connectionpoints = new int[2];

            connectionpoints[0] = InverseDirection(childssector);
            connectionpoints[1] = childssector;

            return connectionpoints;

        }

        private static int GetSecondSector(int sector, double bearing)
        {
            // Picks the perpendicular sector toward the parent: for a vertical sector, |bearing|
            // under 90 means the parent is at larger x and gives 3, else 1; for a horizontal one a
            // negative bearing means the parent is at smaller y and gives 2, else 0.
            if (sector == 0 || sector == 2)
            {
                return Math.Abs(bearing) < 90 ? 3 : 1;
            }

            return bearing < 0 ? 2 : 0;
        }

        private static bool IsNodeInHotZone(TimeMapNodeBase parentNode, PointFloat childnodemidpoint, int sector)
        {
            // Inclusive bounds, so a child centred exactly on the parent's edge is in the hot
            // zone.
            if (sector == 0 || sector == 2)
            {
                if (childnodemidpoint.x >= parentNode.xCoordinate && childnodemidpoint.x <= parentNode.xCoordinate + parentNode.width)
                {
                    return true;
                }
            }
            else
            {
                if (childnodemidpoint.y >= parentNode.yCoordinate && childnodemidpoint.y <= parentNode.yCoordinate + parentNode.height)
                {
                    return true;
                }
            }

            return false;
        }

        private static void SetConnectionPoints(TimeMapNodeBase node, int parentConnection, int nodeConnection)
        {
            node.parentNodeConnection = parentConnection;
            node.connection = nodeConnection;
        }

        [JSInvokable]
        public static void UpdateTranslation(ZoomTransform translationvalues) //QUESTION: Not sure ideal to update the root node for tracking this?
        {
            // Pan and zoom are stored on node 0; nothing else here reads them.
            _nodeDictionary[0].xTranslate = translationvalues.x;
            _nodeDictionary[0].yTranslate = translationvalues.y;
            _nodeDictionary[0].scale = translationvalues.k;
        }

        public int GetNewNodeID()
        {
            // Pre-increment: the counter advances before it is returned, so the value returned is
            // also the id the next AddNode will assign.
            return ++_nodeId;
        }

        [JSInvokable]
        public static int GetConnectionNodeId(int ProximalNodeId, Single[] mouseCoordinates, int sourceNodeId)
        {
            // Nearest node to the mouse, falling back to sourceNodeId when the candidate is the
            // source itself or one of its descendants. A source of 0 always falls back, because
            // IsNodeDescendant treats 0 as an ancestor of every node.
            var connectionNodeId = GetNearestNodeId(_nodeDictionary[ProximalNodeId], mouseCoordinates[0], mouseCoordinates[1]);

            if (IsNodeDescendant(sourceNodeId, connectionNodeId))
            {
                connectionNodeId = sourceNodeId;
            }

            return connectionNodeId;
        }

        [JSInvokable]
        public static int GetParentNodeIdFromProximalNode(int ProximalNodeId, Single[] mouseCoordinates)
        {
            // Takes the node nearest the mouse as the prospective parent, but when the mouse lies
            // close to that node's edge facing its own parent, the node's parent is returned
            // instead. Children of the root are never redirected.
            var parentNodeId = GetNearestNodeId(_nodeDictionary[ProximalNodeId], mouseCoordinates[0], mouseCoordinates[1]);

            var node = _nodeDictionary[parentNodeId]; //This is the parent node

            if (node.parentNodeId > 0)  //Exclude root node from this?
            {
                Single growMouse = 0; //QUESTION: Poor naming..
                Single pertinentproperty = 0;

                switch (node.connection)
                {
                    case 0:
                        // growMouse is the distance from the edge facing the parent inward to the
                        // mouse, along the axis of the link.
                        growMouse = mouseCoordinates[1] - node.yCoordinate;
                        pertinentproperty = node.height;
                        break;
                    case 2:
                        growMouse = node.yCoordinate + node.height - mouseCoordinates[1];
                        pertinentproperty = node.height;
                        break;
                    case 3:
                        growMouse = mouseCoordinates[0] - node.xCoordinate;
                        pertinentproperty = node.width;
                        break;
                    case 1:
                        growMouse = node.xCoordinate + node.width - mouseCoordinates[0];
                        pertinentproperty = node.width;
                        break;
                }

                //QUESTION: How to check for a descendant with nunber????

                if (growMouse < pertinentproperty * Constants.nodedimensionfactor) //QUESTION: Review for special cases when there is an existing node.
                {
                    // For side 0 with top 100, height 40 and a mouse y of 105, growMouse is 5; if
                    // 5 < 40 × nodedimensionfactor the new node goes under this node's parent.
                    parentNodeId = node.parentNodeId;
                }

            }

            return parentNodeId;

        }

        private static int GetNearestNodeId(TimeMapNodeBase proximalnode, float mouseXCoordinate, float mouseYCoordinate)
        {
            // Candidates come from the interval tree for the mouse point, with the proximal node
            // as fallback.
            var nodestocheck = _twoDIntervalTree.FindNodes(new PointFloat(mouseXCoordinate, mouseYCoordinate));
            return GetNearestNodeIdFromHash(nodestocheck, proximalnode.nodeid, mouseXCoordinate, mouseYCoordinate);
        }

        private static int GetNearestNodeIdFromHash(HashSet<int> nodesToCheck, int proximalNodeId, float mouseXCoordinate, float mouseYCoordinate)
        {
            // With exactly one candidate, or none, the proximal id is returned without measuring;
            // otherwise the candidate whose rectangle is closest wins, the first one enumerated on
            // ties.
            if (nodesToCheck.Count == 1)
            {
                return proximalNodeId;
            }

            var nearestnodeid = proximalNodeId;
            var shortestdistance = Single.MaxValue;

            foreach (var id in nodesToCheck)
            {
                var node = _nodeDictionary[id];

                var nearestcoordinates = GetNearestCoordinates(node, mouseXCoordinate, mouseYCoordinate);
                var distance = GetDistance(mouseXCoordinate, mouseYCoordinate, nearestcoordinates);

                if (distance < shortestdistance)
                {
                    shortestdistance = distance;
                    nearestnodeid = id;
                }
            }

            return nearestnodeid;
        }

        private static int GetNearestNodeIdFromHash(HashSet<int> nodesToCheck, TimeMapNodeBase node)
        {

            // Measures from the node's centre rather than from the mouse; an empty set gives 0.
            var xCoordinate = node.xCoordinate + node.width / 2;
            var yCoordinate = node.yCoordinate + node.height / 2;

            var shortestdistance = Single.MaxValue;
            var nearestnodeid = 0;

            foreach (var id in nodesToCheck)
            {
                var nodetocheck = _nodeDictionary[id];

                var nearestcoordinates = GetNearestCoordinates(nodetocheck, xCoordinate, yCoordinate);
                var distance = GetDistance(xCoordinate, yCoordinate, nearestcoordinates);

                if (distance < shortestdistance)
                {
                    shortestdistance = distance;
                    nearestnodeid = id;
                }
            }

            return nearestnodeid;

        }

        private static Single GetDistance(float mouseXCoordinate, float mouseYCoordinate, PointFloat coordinates)
        {
            // Squared distance, which orders candidates the same as true distance without a square
            // root: offsets of 3 and 4 give 25.
            return (mouseXCoordinate - coordinates.x) * (mouseXCoordinate - coordinates.x) + (mouseYCoordinate - coordinates.y) * (mouseYCoordinate - coordinates.y);
        }

        private static PointFloat GetNearestCoordinates(TimeMapNodeBase node, float mouseXCoordinate, float mouseYCoordinate)
        {
            // Clamps the point to the node's rectangle column by column. Left or right of the
            // node, x snaps to that edge and y is clamped within the node's height. Within its
            // horizontal span, x is the point's own and y is the top edge unless the point is at
            // or below the bottom edge.
            var nearestCoordinates = new PointFloat(0, 0);

            if (mouseXCoordinate < node.xCoordinate)
            {
                nearestCoordinates.x = node.xCoordinate;

                if (mouseYCoordinate < node.yCoordinate)
                {
                    nearestCoordinates.y = node.yCoordinate;
                    return nearestCoordinates;
                }

                if (mouseYCoordinate < node.yCoordinate + node.height)
                {
                    nearestCoordinates.y = mouseYCoordinate;
                    return nearestCoordinates;
                }

                nearestCoordinates.y = node.yCoordinate + node.height;
                return nearestCoordinates;
            }

            if (mouseXCoordinate < node.xCoordinate + node.width)
            {
                nearestCoordinates.x = mouseXCoordinate;

                if (mouseYCoordinate < node.yCoordinate + node.height)
                {
                    nearestCoordinates.y = node.yCoordinate;
                    return nearestCoordinates;
                }

                nearestCoordinates.y = node.yCoordinate + node.height;
                return nearestCoordinates;
            }

            nearestCoordinates.x = node.xCoordinate + node.width;

            if (mouseYCoordinate < node.yCoordinate)
            {
                nearestCoordinates.y = node.yCoordinate;
                return nearestCoordinates;
            }

            if (mouseYCoordinate < node.yCoordinate + node.height)
            {
                nearestCoordinates.y = mouseYCoordinate;
                return nearestCoordinates;
            }

            nearestCoordinates.y = node.yCoordinate + node.height;
            return nearestCoordinates;
        }

        [JSInvokable]
        public static string SwitchParent(int childnodeid, int oldparentid, int newparentid)
        {
            // Re-parents unless the new parent is the child itself or one of its descendants,
            // which would form a cycle; in that case the old parent and the child are only marked
            // changed. The child's JSON is returned either way.
            if (!IsNodeDescendant(childnodeid, newparentid)) //QUESTION and FIX: Have already loaded the node - another function to load and process connections on the map then pick out the one
            {
                ChangeParent(childnodeid, oldparentid, newparentid);
            }
            else
            {
                _nodeDictionary[oldparentid].MarkAsChanged();
                _nodeDictionary[childnodeid].MarkAsChanged();
            }

            return JsonConvert.SerializeObject(_nodeDictionary[childnodeid]);
        }

        private static void ChangeParent(int childnodeid, int oldparentid, int newparentid)
        {
            // Equal parents return early, so the child is not removed and re-added.
            if (oldparentid == newparentid)
            {
                return;
            }

            //Remove from old parent
            var childnode = _nodeDictionary[childnodeid];
            _nodeDictionary[oldparentid].RemoveChildNode(childnode);

            //Add to new parent
            _nodeDictionary[newparentid].AddChildNode(childnode);

            // Colours and sides are computed after the move, each looking the parent up through
            // childnode.parentNodeId.
            UpdateColoursAndFontsToMatchParent(childnode);

            UpdateConnectionPoints(childnode);
        }

        private static void UpdateColoursAndFontsToMatchParent(TimeMapNodeBase node)
        {
            // Copies fill and font size from a non-root parent that passes them down, then repeats
            // for the node's children, where the check is on this node's flag; the walk stops
            // below any node that does not pass down.
            if (_nodeDictionary[node.parentNodeId].nodeid != 0)    //Not nceessary as root  chiildren do not inherit - leave in for sanity check though..
            {
                if (_nodeDictionary[node.parentNodeId].childrenInherit)
                {
                    node.fill = _nodeDictionary[node.parentNodeId].fill;
                    node.fontsizepx = _nodeDictionary[node.parentNodeId].fontsizepx;
                    //It must inherit to then impact the children
                    foreach (var childnode in node.children)
                    {
                        UpdateColoursAndFontsToMatchParent(childnode);
                    }
                }
            }

        }

        [JSInvokable]
        public static void UpdateText(int nodeid, string text)
        {
            _nodeDictionary[nodeid].name = text;
        }

        private static bool IsNodeDescendant(int parentnodeid, int potentialdescendant)
        {
            // True when potentialdescendant is parentnodeid, lies below it, or parentnodeid is 0.
            // Otherwise it walks parent ids upward until node 0: for the chain 0, 3, 8, 12,
            // checking 3 against 12 steps from 12 to 8 and finds parent 3.
            if (parentnodeid == potentialdescendant || parentnodeid == 0) //should be used as trees are indexed from 1
            {
                return true;
            }

            var nodetochange = _nodeDictionary[potentialdescendant];

            while (nodetochange.nodeid != 0) //The root node is 0
            {
                if (nodetochange.parentNodeId == parentnodeid)
                {
                    return true;
                }

                nodetochange = _nodeDictionary[nodetochange.parentNodeId];
            }

            return false;

        }

        public int GetLastNodeID()
        {
            // Returns the counter as it stands, which is the next id AddNode will assign.
            return _nodeId;
        }

        public static int GetTreeDepth()
        {
            return _treeDepth;
        }

        public static string GetJsonData()
        {
            // Serializes node 0, whose children nest the rest of the tree in the form LoadFromJson
            // reads back; an empty string only when the dictionary is empty.
            return _nodeDictionary.Count <= 0 ? string.Empty : JsonConvert.SerializeObject(_nodeDictionary[0]);
        }

        [JSInvokable]
        public static Task<string> GetJsonDataAsync() //QUESTION: Hmmm task required? Also review variety of Json functions..
        {
            // Same result wrapped in a completed task.
            return _nodeDictionary.Count <= 0 ? Task.FromResult(string.Empty) : Task.FromResult(JsonConvert.SerializeObject(_nodeDictionary[0])); //Root node ID will always be 0
        }

        /// <summary>
        /// Replaces the whole map with the tree in JsonData and returns whether it did; malformed
        /// JSON or a null result returns false and leaves the current map untouched.
        /// </summary>
        public static bool LoadFromJson(string JsonData)
        {

            TimeMapNodeRoot deserializedmap;

            try
            {
                deserializedmap = JsonConvert.DeserializeObject<TimeMapNodeRoot>(JsonData);
            }
            catch (JsonException e)
            {
                Console.WriteLine(e.Message);
                return false;
            }

            if (deserializedmap == null)
            {
                return false;
            }

            //QUESTION: Should I need to clear these?
            _nodeDictionary.Clear();
            // Reset before population so the highest id and depth are taken from the loaded tree
            // alone.
            _nodeId = 0;
            _treeDepth = 1;

            PopulateNodeDictionary(deserializedmap);
            _rootNode = deserializedmap;

            // The walk leaves _nodeId at the highest id found, so it is bumped to the next free
            // one: ids 0 to 7 leave it at 8.
            _nodeId++;
            // The tree is rebuilt in one pass rather than by per-node upserts.
            _twoDIntervalTree.LoadNodeDictionary(_nodeDictionary);

            return true;
        }

        //QUESTION: Maybe move into the deserialization method (actually to the main class). Also maybe should be a list traversal..
        private static void PopulateNodeDictionary(TimeMapNodeBase timeMap)
        {
            // Pre-order: a node is added before its children, and a repeated id makes
            // Dictionary.Add throw ArgumentException.
            _nodeDictionary.Add(timeMap.nodeid, timeMap); //First initially the root node then progressively the children are added
            timeMap.SetObserver(_nodeObserver); //Required becuase of my deserialization method. Could subclass JSON deserialiser to make constructor less dependent..
            _nodeObserver.Subscribe(timeMap);

            if (timeMap.nodeid > _nodeId) //Doesnt work if a different order..
            {
                _nodeId = timeMap.nodeid;
            }

            _treeDepth = timeMap.nodedepth > _treeDepth ? timeMap.nodedepth : _treeDepth;

            foreach (var childNode in timeMap.children)
            {
                PopulateNodeDictionary(childNode);
            }
        }

        /// <summary>
        /// Empties the map in place, keeping the root object and id 0, so _rootNode still refers to
        /// the live root.
        /// </summary>
        public static void ClearMap()
        {

            // ToList copies the children because RemoveChildNode changes the collection being
            // looped over.
            foreach (var child in _rootNode.children.ToList())
            {
                _rootNode.RemoveChildNode(child);
            }

            _rootNode.name = string.Empty;
            // Rebuilt as a new dictionary holding only the root.
            _nodeDictionary = _nodeDictionary.Where(node => node.Key == 0).ToDictionary(x => x.Key, x => x.Value);

            _nodeObserver.Unsubscribe();
            // With only the root left, 1 is the next free id.
            _nodeId = 1;
            _treeDepth = 1;

            _twoDIntervalTree.LoadNodeDictionary(_nodeDictionary);
        }

        public static string MapName()
        {
            // At most the first 20 characters of the trimmed root name, or MapMyTime when it is
            // blank, as after ClearMap.
            var mapname = _nodeDictionary[0].name.Trim();

            return mapname.Length != 0 ? mapname.Length < 20 ? mapname : mapname.Substring(0, 20) : "MapMyTime";
        }

        public static void UpdateNodeCoordinates(NodeCoordinates[] nodecoordinates)
        {
            foreach (var nodecoordinate in nodecoordinates)
            {
                // Each node is moved, re-sided and re-indexed; the sides of its children are not
                // recomputed here.
                var node = _nodeDictionary[nodecoordinate.id];
                node.xCoordinate = nodecoordinate.x;
                node.yCoordinate = nodecoordinate.y;
                node.UpdateMidPointConnections();
                UpdateConnectionPoints(node);
                UpdateNodeProximityMap(node);
            }
        }

        /// <summary>
        /// Only leaf nodes are removed. The node leaves the interval tree, its parent's child list
        /// and _nodeDictionary.
        /// </summary>
        public static bool RemoveChildlessNode(TimeMapNodeBase node) //the map node
        {
            if (node.children.Count != 0)
            {
                // A node with children is left fully in place.
                return false;
            }

            _twoDIntervalTree.RemoveNode(node);
            _nodeDictionary[node.parentNodeId].RemoveChildNode(node);
            _nodeDictionary.Remove(node.nodeid);
            return true;
        }

        [JSInvokable]
        public static string[] DeleteNode(int nodeid)
        {
            // Deletes a node and returns JSON for nodes newly attached to its parent: the parent's
            // child ids are noted before and after, and the difference is the set of descendants
            // moved up by DeleteInheritedNodes. The deleted node drops out of the after set on its
            // own.
            var node = _nodeDictionary[nodeid];
            var parentnodeid = node.parentNodeId;
            var nodesnotaffected = new HashSet<int>(_nodeDictionary[parentnodeid].children.Select(x => x.nodeid));

            DeleteInheritedNodes(node, parentnodeid);

            var linkstoupdate = new HashSet<int>(_nodeDictionary[parentnodeid].children.Select(x => x.nodeid));
            linkstoupdate.ExceptWith(nodesnotaffected);

            var jsonnodes = new List<string>();

            foreach (var id in linkstoupdate)
            {
                jsonnodes.Add(JsonConvert.SerializeObject(_nodeDictionary[id]));
            }

            return jsonnodes.ToArray();
        }

        private static void DeleteInheritedNodes(TimeMapNodeBase node, int topparentnodeid)
        {
            // Where a node passes colours down, its child subtree is deleted with it; where it
            // does not, its children move up to topparentnodeid first. For A passing down to B,
            // and B not passing down to C, deleting A moves C to A's parent and removes B, then A.
            if (node.childrenInherit)
            {
                // ToList copies, since each recursive call removes that child from the list.
                foreach (var child in node.children.ToList())
                {
                    DeleteInheritedNodes(child, topparentnodeid);
                }
            }
            else
            {
                //Make a copy of the list as it will be updated
                foreach (var id in node.children.Select(x => x.nodeid).ToList())
                {
                    // A moved child takes the new parent's colours only if that parent passes them
                    // down.
                    ChangeParent(id, node.nodeid, topparentnodeid);
                }
            }

            // The node has been emptied of children by now, which RemoveChildlessNode requires.
            RemoveChildlessNode(node);

        }

        [JSInvokable]
        public static KeyboardNavigationResult ProcessArrowEvent(string keyName, int nodeID)
        {

            // Turns an arrow key into a move to an existing node or a proposal for a new one. The
            // key name must match an ArrowDirection member or Enum.Parse throws, and its integer
            // value is used as a side number.
            var node = _nodeDictionary[nodeID];

            //QUESTION: Probably better plumbing for event listener to pass a number: <option value="1">1 (current)
            var arrowDirection = (int)Enum.Parse<ArrowDirection>(keyName);

            // Children of the root, and the root itself, only move into their own children or
            // propose a new child; they never step to siblings or back to the root.
            if (node.parentNodeId == 0) //Special case - similar to link switching below but seems somewhat unique
            {
                return TopNodeNavigation(node, arrowDirection);
            }

            if (nodeID <= 0) //Should not be possible - will fire no event in UI
                return new KeyboardNavigationResult { navigatetoid = 0, newnodeparentid = 0, x = 0, y = 0 };

            return NodeNavigation(node, arrowDirection);
        }

        //The graph uses some distinct logic as navigation is across edges and anchored on the mid point coordinates not node coordinates

        private static int InverseDirection(int direction)
        {
            // 0 and 2 swap, as do 1 and 3; any other value is returned unchanged.
            if (direction == 0) { return 2; }

            if (direction == 2) { return 0; }

            if (direction == 1) { return 3; }

            return direction == 3 ? 1 : direction;
        }

        /// <summary>
        /// For an ordinary node, the arrow along its link side goes to its parent, and the opposite
        /// arrow goes to its middle child on that side or proposes a new child. A perpendicular
        /// arrow steps along the sorted sibling row or column, and past its end goes to the node's
        /// middle child in that direction or proposes a new sibling.
        /// </summary>
        private static KeyboardNavigationResult NodeNavigation(TimeMapNodeBase node, int arrowDirection)
        {
            var keynavigationresult = new KeyboardNavigationResult { navigatetoid = 0, newnodeparentid = 0, x = 0, y = 0 };

            // connection is the side facing the parent, so pressing toward it returns to the
            // parent.
            if (node.connection == arrowDirection)
            {
                keynavigationresult.navigatetoid = node.parentNodeId;
                return keynavigationresult;
            }

            if (node.connection == InverseDirection(arrowDirection))
            {
                // Children lying in the arrow's direction are attached by the opposite side, hence
                // InverseDirection.
                var middlechildid = GetMiddleConnectedChild(node, InverseDirection(arrowDirection));

                if (middlechildid != 0)
                {
                    keynavigationresult.navigatetoid = middlechildid;
                    return keynavigationresult;
                }

                return CreateNewNavigationNode(node.nodeid, arrowDirection, node);
            }

            var sortedsiblings = GetSortedSiblings(node);

            var nodekey = GetCoordinateKey(node);

            if (IsLastSiblingInList(sortedsiblings, arrowDirection, nodekey))
            {
                // At the end of the row the arrow first looks for this node's own children in that
                // direction.
                var potentialnavigation = GetMiddleConnectedChild(node, InverseDirection(arrowDirection));

                if (potentialnavigation != 0)
                {
                    keynavigationresult.navigatetoid = potentialnavigation;
                    return keynavigationresult;
                }

                // The proposed node is a sibling, so its parent is this node's parent.
                return CreateNewNavigationNode(node.parentNodeId, arrowDirection, node);
            }

            //The pertinent arrow just skips to next (or previous) node in the sortedsiblings list;
            var sib = -1;

            if (arrowDirection == 0 || arrowDirection == 3)
            {
                sib = 1; //Logic just changes to the reverse operator
            }

            // Arrows 0 and 3 move toward smaller coordinates, one place back in the list. With
            // keys 100, 250 and 400 holding ids 7, 9 and 4, node 9 goes to 7 on arrow 3 and to 4
            // on arrow 1.
            keynavigationresult.navigatetoid = sortedsiblings.Values[sortedsiblings.IndexOfKey(nodekey) - sib];
            return keynavigationresult;
        }

        private static bool IsLastSiblingInList(SortedList<float, int> siblinglist, int direction, float key)
        {
            // The end of the list is the first entry for arrows 0 and 3 and the last entry for 1
            // and 2.
            if (direction == 0 || direction == 3)
            {
                return siblinglist.IndexOfKey(key) == 0;
            }

            return siblinglist.IndexOfKey(key) == siblinglist.Count - 1;

        }

        private static KeyboardNavigationResult TopNodeNavigation(TimeMapNodeBase node, int arrowDirection)
        {
            //Mirrored to NodeNavigation - but simpler

            var keynavigationresult = new KeyboardNavigationResult { navigatetoid = 0, newnodeparentid = 0, x = 0, y = 0 };

            if (node.parentNodeId != 0) { return keynavigationresult; } //Exception Perhaps? Should never fire..

            var middlechildid = GetMiddleConnectedChild(node, InverseDirection(arrowDirection));

            if (middlechildid != 0)
            {
                keynavigationresult.navigatetoid = middlechildid;
                return keynavigationresult;
            }

            return CreateNewNavigationNode(node.nodeid, arrowDirection, node);
        }

        /// <summary>
        /// Returns the centre point for a node to be added, with navigatetoid 0 and the intended
        /// parent. The gap from the source is defaultwidth at depth 1, defaultnodeseperation for a
        /// new sibling and half of defaultwidth for a new child.
        /// </summary>
        private static KeyboardNavigationResult CreateNewNavigationNode(int parentnodeid, int arrowDirection, TimeMapNodeBase sourcenode)
        {
            float x = 0, y = 0;

            float newnodeseperation = 0; //Important for root

            if (sourcenode.nodedepth == 1)
            {
                newnodeseperation = Constants.defaultwidth;
            }
            else
            {
                // A new sibling has a parent other than the source, while a new child's parent is
                // the source itself.
                newnodeseperation = parentnodeid != sourcenode.nodeid ? Constants.defaultnodeseperation : Constants.defaultwidth / 2;
            }

            switch (arrowDirection)
            {
                case 0:
                    // AddNode subtracts defaultwidth / 2 from this centre again, so the new node's
                    // left edge matches the source's.
                    x = sourcenode.xCoordinate + Constants.defaultwidth / 2;
                    // Above and below use _calculatednodeheight because the new node's height is
                    // not yet known. Left and right centre it on the source node's height.
                    y = sourcenode.yCoordinate - _calculatednodeheight / 2 - newnodeseperation;
                    break;
                case 2:
                    x = sourcenode.xCoordinate + Constants.defaultwidth / 2;
                    y = sourcenode.yCoordinate + sourcenode.height + _calculatednodeheight / 2 + newnodeseperation;
                    break;
                case 3:
                    // After AddNode's centring, the new node's left edge lands at source x -
                    // defaultwidth - newnodeseperation.
                    x = sourcenode.xCoordinate - Constants.defaultwidth / 2 - newnodeseperation;
                    y = sourcenode.yCoordinate + sourcenode.height / 2;
                    break;
                case 1:
                    x = sourcenode.xCoordinate + sourcenode.width + Constants.defaultwidth / 2 + newnodeseperation;
                    y = sourcenode.yCoordinate + sourcenode.height / 2;
                    break;
            }

            // An arrow value outside 0 to 3 leaves the point at 0, 0.
            return new KeyboardNavigationResult { navigatetoid = 0, newnodeparentid = parentnodeid, x = x, y = y };
        }

        //multi direction can occur if center node in list is getting the tab...
        private static int GetMiddleConnectedChild(TimeMapNodeBase node, int connectiondirection)
        {
            // Children on the given side, sorted along it; the middle is index count / 2, so 3
            // children give index 1 and 4 give index 2, and 0 means there are none.
            var sortedchildren = GetSortedSiblingList(node.nodeid, connectiondirection);

            var siblingcount = sortedchildren.Count();

            if (siblingcount == 0)
                return 0;

            return sortedchildren.Values[siblingcount / 2]; //Lower
        }

        private static SortedList<float, int> GetSortedSiblings(TimeMapNodeBase node)
        {
            // Siblings on the node's own side, the node itself included.
            return GetSortedSiblingList(node.parentNodeId, node.connection);
        }

        private static SortedList<float, int> GetSortedSiblingList(int parentNodeId, int connectiondirection)
        {
            // Keys are x for sides 0 and 2, whose siblings form a row, and y for sides 1 and 3;
            // two such children with the same key make ToDictionary throw ArgumentException.
            if (connectiondirection == 0 || connectiondirection == 2)
            {
                return new SortedList<float, int>(_nodeDictionary[parentNodeId]
                                                   .children
                                                   .Where(x => x.connection == connectiondirection)
                                                   .ToDictionary(x => x.xCoordinate, x => x.nodeid));
            }

            return new SortedList<float, int>(_nodeDictionary[parentNodeId]
                                               .children
                                               .Where(x => x.connection == connectiondirection)
                                               .ToDictionary(x => x.yCoordinate, x => x.nodeid));
        }

        private static float GetCoordinateKey(TimeMapNodeBase node)
        {
            // Same key choice as GetSortedSiblingList, so IndexOfKey finds the node in its own
            // list.
            return node.connection == 3 || node.connection == 1 ? node.yCoordinate : node.xCoordinate;
        }
    }
}
