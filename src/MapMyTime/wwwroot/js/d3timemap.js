window.blazorLocalStorage = {
    get: key => JSON.parse(window.localStorage.getItem(key)),
    set: (key, value) => window.localStorage.setItem(key, JSON.stringify(value)),
    delete: key => window.localStorage.removeItem(key)
};

window.D3TimeMapUtilities = {
    init: function (contextMenuItemsJson) {
    },
    setFirstVisit: () => blazorLocalStorage.set('firstVisit', true)
};
