// ScrollTracker: a course page's units that complete by being read. Each unit wrapper with the classes
// "unit scroll" (id "w…", attribute contentid "w…") is reported to .NET (ScrolledToUnit) once it has
// come into view; a page being read reports a session to .NET (TrackSession) now and every minute.
window.ScrollTracker = (function () {
    "use strict";

    var SESSION_MS = 60 * 1000;
    var observer = null;
    var dotNet = null;
    var sent = {};      // unit id -> true once reported
    var queues = {};    // content id -> { busy, units: [unit elements waiting], current }
    var session = null;

    // A unit has been read once its whole height is in view, or once it fills half the window.
    function inView(entry) {
        var viewport = window.innerHeight || document.documentElement.clientHeight;
        return entry.isIntersecting &&
            (entry.intersectionRatio >= 0.99 || entry.intersectionRect.height >= viewport / 2);
    }

    // Reports go out one at a time per page, so a failure told back (trackFailed) belongs to the
    // unit in flight.
    function next(contentId) {
        var queue = queues[contentId];
        if (!queue || queue.busy || queue.units.length === 0 || !dotNet) return;
        var unit = queue.units.shift();
        queue.busy = true;
        queue.current = unit;
        dotNet.invokeMethodAsync("ScrolledToUnit", contentId, unit.id)
            .catch(function () { })
            .then(function () {
                queue.busy = false;
                queue.current = null;
                next(contentId);
            });
    }

    function report(unit) {
        var contentId = unit.getAttribute("contentid");
        if (!unit.id || !contentId || sent[unit.id]) return;
        sent[unit.id] = true;
        var queue = queues[contentId] || (queues[contentId] = { busy: false, units: [], current: null });
        queue.units.push(unit);
        next(contentId);
    }

    function onChange(entries) {
        entries.forEach(function (entry) {
            if (inView(entry)) {
                observer.unobserve(entry.target);
                report(entry.target);
            }
        });
    }

    function thresholds() {
        var list = [];
        for (var i = 0; i <= 20; i++) list.push(i / 20);
        return list;
    }

    return {
        // Watches the units under the element (the page's content view); units rendered a little
        // later are picked up as they appear.
        track: function (elementId, dotNetRef) {
            dotNet = dotNetRef;
            if (!observer) observer = new IntersectionObserver(onChange, { threshold: thresholds() });
            var tries = 0;
            (function watch() {
                var root = document.getElementById(elementId);
                var units = root ? root.querySelectorAll(".unit.scroll") : [];
                Array.prototype.forEach.call(units, function (unit) {
                    if (!sent[unit.id] && !unit.hasAttribute("data-tracked")) {
                        unit.setAttribute("data-tracked", "");
                        observer.observe(unit);
                    }
                });
                if (tries++ < 20) setTimeout(watch, 500);
            })();
        },
        // The unit of this page last reported was not recorded: it stops being a tracked unit.
        trackFailed: function (contentId) {
            var queue = queues[contentId];
            var unit = queue && queue.current;
            if (unit) unit.classList.remove("scroll");
            if (window.console) console.warn("ScrollTracker: progress not recorded for " + (unit ? unit.id : contentId));
        },
        // Calls TrackSession now and every minute while the page is open, until stopSession.
        trackSession: function (dotNetRef) {
            if (session) clearInterval(session);
            var tick = function () { dotNetRef.invokeMethodAsync("TrackSession").catch(function () { }); };
            tick();
            session = setInterval(tick, SESSION_MS);
        },
        stopSession: function () {
            if (session) clearInterval(session);
            session = null;
        }
    };
})();
