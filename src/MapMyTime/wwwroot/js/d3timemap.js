window.blazorLocalStorage = {
    get: key => JSON.parse(window.localStorage.getItem(key)),
    set: (key, value) => window.localStorage.setItem(key, JSON.stringify(value)),
    delete: key => window.localStorage.removeItem(key)
};

// The map's front end: draws the map that TimeMapMaster holds into the page's SVG and hands the
// user's actions to TimeMapMaster. Calls run one after another, in the order the user made them.
window.D3TimeMapUtilities = (function () {
    const dotnet = (method, ...args) => DotNet.invokeMethodAsync('MapMyTime', method, ...args);
    let svg, zoom, zoomLayer, linkLayer, nodeLayer, menuItems, nodeHeight, nodes = {}, queued = Promise.resolve();

    function queue(action) {
        queued = queued.then(action).catch(console.error);
        return queued;
    }

    async function init(contextMenuItemsJson) {
        menuItems = JSON.parse(contextMenuItemsJson);
        svg = d3.select('#timemap');
        zoomLayer = svg.append('g');
        linkLayer = zoomLayer.append('g');
        nodeLayer = zoomLayer.append('g');
        zoom = d3.zoom()
            .on('zoom', e => zoomLayer.attr('transform', e.transform))
            .on('end', e => queue(() => dotnet('UpdateTranslation', { k: e.transform.k, x: e.transform.x, y: e.transform.y })));
        svg.call(zoom).on('dblclick.zoom', null).on('click', mapClicked);
        const root = await load();
        nodeHeight = measureOneLine(root.fontsizepx);
        await dotnet('SetCalculatedNodeHeight', nodeHeight);
        await drawMap();
    }

    async function load() {
        const root = JSON.parse(await dotnet('GetJsonDataAsync'));
        nodes = {};
        (function add(node) {
            nodes[node.nodeid] = node;
            node.children.forEach(add);
        })(root);
        return root;
    }

    function drawMap() {
        return queue(async () => {
            const root = await load();
            nodeLayer.selectAll('*').remove();
            Object.values(nodes).forEach(drawNode);
            drawLinks();
            svg.call(zoom.transform, d3.zoomIdentity.translate(root.xTranslate, root.yTranslate).scale(root.scale));
            await dotnet('ClearChangedNodeSet');
            await reportSizes(Object.keys(nodes).map(Number));
        });
    }

    // Redraws the notes the map names as changed, then reports those whose drawn size differs.
    async function refresh() {
        const changed = await dotnet('GetChangedNodeSet');
        await load();
        changed.forEach(id => nodes[id] ? drawNode(nodes[id]) : nodeLayer.select('#node-' + id).remove());
        drawLinks();
        await dotnet('ClearChangedNodeSet');
        await reportSizes(changed);
    }

    async function reportSizes(ids) {
        const dimensions = [];
        ids.forEach(id => {
            const div = nodeLayer.select('#node-' + id + ' div').node();
            const node = nodes[id];
            if (div && (div.offsetWidth !== node.width || div.offsetHeight !== node.height)) {
                dimensions.push({ nodeid: id, height: div.offsetHeight, width: div.offsetWidth, autosize: node.autosize });
            }
        });
        if (dimensions.length > 0) {
            await dotnet('UpdateNodeDimensionsAsync', dimensions, true);
            await refresh();
        }
    }

    function measureOneLine(fontsize) {
        const div = nodeLayer.append('foreignObject').append('xhtml:div').attr('class', 'notetext autosize').style('font-size', fontsize + 'px').text('M');
        const height = div.node().offsetHeight;
        div.node().parentNode.remove();
        return height;
    }

    function drawNode(node) {
        if (node.nodeid === 0) {
            return;
        }
        const id = node.nodeid;
        let group = nodeLayer.select('#node-' + id);
        if (group.empty()) {
            group = nodeLayer.append('g').attr('id', 'node-' + id).attr('class', 'node').call(nodeDrag).on('contextmenu', e => showMenu(e, id));
            group.append('rect').attr('rx', 3);
            group.append('foreignObject').append('xhtml:div').attr('class', 'notetext').attr('contenteditable', true)
                .on('input', e => {
                    const text = e.target.innerText;
                    queue(async () => {
                        await dotnet('UpdateText', id, text);
                        await refresh();
                    });
                })
                .on('keydown', e => arrowPressed(e, id));
        }
        group.attr('transform', `translate(${node.xCoordinate},${node.yCoordinate})`);
        group.select('rect').attr('width', node.width).attr('height', node.height).attr('fill', node.fill);
        group.select('foreignObject').attr('width', node.width).attr('height', node.height);
        const div = group.select('div')
            .classed('autosize', node.autosize)
            .style('font-size', node.fontsizepx + 'px')
            .style('width', node.autosize ? null : node.width + 'px')
            .style('min-width', node.autosize ? (node.fontsizepx * 8 + 10) + 'px' : null)
            .node();
        if (div.innerText !== node.name && div !== document.activeElement) {
            div.innerText = node.name;
        }
    }

    function drawLinks() {
        linkLayer.selectAll('line')
            .data(Object.values(nodes).filter(node => node.nodeid > 0 && node.parentNodeId > 0), node => node.nodeid)
            .join(enter => enter.append('line').attr('class', 'link').call(linkDrag))
            .attr('id', node => 'link-' + node.nodeid)
            .each(function (node) {
                setLink(this, node.midpointconnections[node.connection], nodes[node.parentNodeId].midpointconnections[node.parentNodeConnection]);
            });
    }

    function setLink(line, from, to) {
        d3.select(line).attr('x1', from.x).attr('y1', from.y).attr('x2', to.x).attr('y2', to.y);
    }

    // The first note, other than the one left out, whose proximity area holds the point.
    function proximalNode(x, y, leftOut) {
        return Object.values(nodes).find(node => node.nodeid > 0 && node.nodeid !== leftOut
            && x >= node.leftProximityRect && x <= node.rightProximityRect && y >= node.topProximityRect && y <= node.bottomProximityRect);
    }

    function mapClicked(e) {
        if (e.target !== svg.node() || closeMenu()) {
            return;
        }
        const [x, y] = d3.pointer(e, zoomLayer.node());
        queue(async () => {
            const proximal = proximalNode(x, y);
            const parentNodeId = proximal ? await dotnet('GetParentNodeIdFromProximalNode', proximal.nodeid, [x, y]) : 0;
            await addNode(x, y, parentNodeId);
        });
    }

    async function addNode(x, y, parentNodeId) {
        const node = JSON.parse(await dotnet('AddNewNodeAsync', [x, y], parentNodeId, nodeHeight));
        await refresh();
        focusNode(node.nodeid, true);
    }

    function focusNode(id, selectText) {
        const div = nodeLayer.select('#node-' + id + ' div').node();
        div.focus();
        if (selectText) {
            window.getSelection().selectAllChildren(div);
        } else {
            window.getSelection().collapse(div, div.childNodes.length);
        }
    }

    // Shift+Alt+Arrow moves the focus to the note in that direction, or makes a new note there.
    function arrowPressed(e, id) {
        if (!e.shiftKey || !e.altKey || !e.key.startsWith('Arrow')) {
            return;
        }
        e.preventDefault();
        queue(async () => {
            const result = await dotnet('ProcessArrowEvent', e.key, id);
            if (result.navigatetoid !== 0) {
                focusNode(result.navigatetoid, false);
            } else if (result.newnodeparentid !== 0) {
                await addNode(result.x, result.y, result.newnodeparentid);
            }
        });
    }

    // The note's menu: one control for each of the page's context menu items, each starting at
    // the note's value of its attributename.
    function showMenu(e, id) {
        e.preventDefault();
        closeMenu();
        const node = nodes[id];
        const [x, y] = d3.pointer(e, zoomLayer.node());
        const menu = zoomLayer.append('foreignObject').attr('id', 'contextmenu').attr('x', x).attr('y', y).attr('width', 180).attr('height', 150)
            .on('mousedown wheel', event => event.stopPropagation())
            .append('xhtml:div').attr('class', 'contextmenu');
        menuItems.forEach(item => {
            const control = menu.append(item.menuparent).text(item.menutext).append(item.menuelement).attr('type', item.menutype);
            if (item.menutype === 'button') {
                control.text('Delete').on('click', () => menuUsed(item, id, control.node()));
                return;
            }
            if (item.menutype === 'range') {
                control.attr('min', item.minvalue).attr('max', item.maxvalue);
            }
            control.property(item.menutype === 'checkbox' ? 'checked' : 'value', node[item.attributename])
                .on('change', () => menuUsed(item, id, control.node()));
        });
    }

    function menuUsed(item, id, control) {
        queue(async () => {
            if (item.menutype === 'checkbox') {
                await dotnet(item.dotnetmethod, id, control.checked);
            } else if (item.menutype === 'button') {
                closeMenu();
                await dotnet(item.dotnetmethod, id);
            } else {
                const ids = await dotnet('ReturnNodesToChangeAsync', id);
                await dotnet(item.dotnetmethod, ids, item.menutype === 'range' ? Number(control.value) : control.value);
            }
            await refresh();
        });
    }

    // Closes the note menu; true when one was open.
    function closeMenu() {
        const menu = zoomLayer.select('#contextmenu');
        menu.remove();
        return !menu.empty();
    }

    const nodeDrag = d3.drag()
        .on('drag', function (e) {
            const id = Number(this.id.substring(5));
            const node = nodes[id];
            node.xCoordinate += e.dx;
            node.yCoordinate += e.dy;
            d3.select(this).attr('transform', `translate(${node.xCoordinate},${node.yCoordinate})`);
            const x = node.xCoordinate, y = node.yCoordinate;
            queue(async () => {
                (await dotnet('RecalculateMovedNodeLinks', id, x, y)).map(JSON.parse).forEach(details => {
                    const line = linkLayer.select('#link-' + details.nodeid);
                    if (!line.empty()) {
                        setLink(line.node(), details.linkendpoints[0], details.linkendpoints[1]);
                    }
                });
            });
        })
        .on('end', function (e) {
            const id = Number(this.id.substring(5));
            // d3.drag keeps the browser from placing the caret, so a click without a move places it here.
            if (e.x === e.subject.x && e.y === e.subject.y) {
                focusNode(id, false);
                const caret = document.caretPositionFromPoint(e.sourceEvent.clientX, e.sourceEvent.clientY);
                if (caret && this.contains(caret.offsetNode)) {
                    window.getSelection().collapse(caret.offsetNode, caret.offset);
                }
                return;
            }
            queue(async () => {
                await dotnet('UpdateProximityMapAsync', [id]);
                await refresh();
            });
        });

    const linkDrag = d3.drag()
        .subject(e => ({ x: e.x, y: e.y }))
        .on('drag', function (e) {
            d3.select(this).attr('x2', e.x).attr('y2', e.y);
        })
        .on('end', (e, child) => queue(async () => {
            const target = proximalNode(e.x, e.y, child.nodeid);
            if (target) {
                const newParentNodeId = await dotnet('GetConnectionNodeId', target.nodeid, [e.x, e.y], child.nodeid);
                await dotnet('SwitchParent', child.nodeid, child.parentNodeId, newParentNodeId);
            }
            await refresh();
        }));

    return {
        init: init,
        drawMap: drawMap,
        saveMap: (fileName, json) => {
            const link = document.createElement('a');
            link.href = URL.createObjectURL(new Blob([json], { type: 'application/json' }));
            link.download = fileName;
            link.click();
            setTimeout(() => URL.revokeObjectURL(link.href));
        },
        setFirstVisit: () => blazorLocalStorage.set('firstVisit', true)
    };
})();
