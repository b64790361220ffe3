// Page script of the validation page: keys, zone selection on the page image, zoom and focus.

// Keys pressed outside text inputs go to the page; Esc always does.
window.LoadEvents = function (name, dotNetRef) {
    document.addEventListener('keydown', function (e) {
        var tag = e.target.tagName;
        if (e.keyCode === 27 || (tag !== 'INPUT' && tag !== 'TEXTAREA' && tag !== 'SELECT')) {
            dotNetRef.invokeMethodAsync('HandleKeyDown', e.keyCode);
        }
    });
    return name;
};

// A drag or click on the page image selects a zone in image pixels: text selection, or a fixed zone with Ctrl.
window.initializeCanvas = function (dotNetRef) {
    var start = null;
    var toImage = function (e) {
        var canvas = document.getElementById('imagecanvas');
        var rect = canvas.getBoundingClientRect();
        var scale = canvas.dataset.width / rect.width;
        return { x: (e.clientX - rect.left) * scale, y: (e.clientY - rect.top) * scale };
    };
    document.addEventListener('mousedown', function (e) {
        if (e.button === 0 && e.target.closest('#imagecanvas')) {
            start = toImage(e);
            e.preventDefault();
        }
    });
    document.addEventListener('mouseup', function (e) {
        if (start !== null) {
            var end = toImage(e);
            dotNetRef.invokeMethodAsync('HandleZoneSelection', start.x, start.y, end.x - start.x, end.y - start.y, e.ctrlKey ? 6 : 5);
            start = null;
        }
    });
    return '';
};

// Zoom of the page image.
window.canvasFunctions = {
    scale: 1,
    apply: function (scale) {
        this.scale = scale;
        document.getElementById('imagecanvas').style.zoom = scale;
    },
    zoomIn: function () { this.apply(this.scale * 1.25); },
    zoomOut: function () { this.apply(this.scale / 1.25); },
    zoomFullPage: function () {
        var view = document.getElementById('imageview');
        var canvas = document.getElementById('imagecanvas');
        this.apply(Math.min(view.clientWidth / canvas.offsetWidth, view.clientHeight / canvas.offsetHeight));
    },
    zoomPageWidth: function () {
        var canvas = document.getElementById('imagecanvas');
        this.apply(document.getElementById('imageview').clientWidth / canvas.offsetWidth);
    }
};

window.validationFunctions = {
    focus: function (id) {
        var element = document.getElementById(id);
        if (element) {
            element.focus();
        }
    }
};
