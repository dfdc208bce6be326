// CarouselHelpers: the carousel's scrolling, its dots ("nodes") and slide tracking. The carousel
// {id} has a viewport {id}-inner, a roll {id}-roll of [carousel-item] slides and a dot strip
// {id}-nodes that this script fills. Slide changes and clicks go back to .NET as CarouselSlide
// and CarouselClick.
window.CarouselHelpers = (function () {
    "use strict";

    var carousels = {};

    function remPixels() {
        return window.CoreHelpers ? CoreHelpers.remPixels() : 16;
    }

    function slides(c) {
        var roll = document.getElementById(c.id + "-roll");
        return roll ? Array.prototype.filter.call(roll.children, function (e) { return e.hasAttribute("carousel-item"); }) : [];
    }

    // Slides in view at the current width: elas from 90rem, tabl from 64rem, tabp from 48rem.
    function visibleCount(c) {
        var rems = window.innerWidth / remPixels(), v = c.visible;
        if (rems >= 90) v = c.elas || c.tabl || c.tabp || c.visible;
        else if (rems >= 64) v = c.tabl || c.tabp || c.visible;
        else if (rems >= 48) v = c.tabp || c.visible;
        return Math.max(1, v || 1);
    }

    function lastIndex(c) {
        return Math.max(0, slides(c).length - visibleCount(c));
    }

    function layout(c) {
        var inner = document.getElementById(c.id + "-inner"), roll = document.getElementById(c.id + "-roll");
        if (!inner || !roll) return;
        var visible = visibleCount(c), width = 100 / visible;
        inner.style.overflow = "hidden";
        inner.style.touchAction = "pan-y";
        roll.style.display = "flex";
        roll.style.transition = "transform 0.3s ease";
        slides(c).forEach(function (s) {
            s.style.flex = "0 0 " + width + "%";
            s.style.maxWidth = width + "%";
        });
        c.index = Math.min(c.index, lastIndex(c));
        roll.style.transform = "translateX(-" + c.index * width + "%)";
        buildNodes(c);
    }

    // Whether the dots show at the current width: the carousel's --cs-{size}-show-nodes (or
    // --cs-show-nodes) set on the dot strip, from the current size down; shown when none is set.
    function showNodes(nodes) {
        var rems = window.innerWidth / remPixels(), sizes = ["phab"];
        if (rems >= 48) sizes.unshift("tabp");
        if (rems >= 64) sizes.unshift("tabl");
        if (rems >= 90) sizes.unshift("elas");
        for (var i = 0; i < sizes.length; i++) {
            var v = nodes.style.getPropertyValue("--cs-" + sizes[i] + "-show-nodes").trim();
            if (v) return v !== "0";
        }
        return nodes.style.getPropertyValue("--cs-show-nodes").trim() !== "0";
    }

    function buildNodes(c) {
        var nodes = document.getElementById(c.id + "-nodes");
        if (!nodes) return;
        var all = slides(c), pages = lastIndex(c) + 1;
        nodes.innerHTML = "";
        for (var i = 0; i < pages; i++) {
            var dot = document.createElement("span");
            dot.setAttribute("carousel-node", "");
            var slide = all[i];
            var label = slide ? slide.getAttribute("data-node-label") : "";
            var known = c.states[i] !== undefined ? c.states[i] : (slide ? slide.getAttribute("data-default-state") : "");
            // A label may be markup (an icon).
            if (label) dot.innerHTML = label;
            if (known) dot.classList.add(known);
            if (i === c.index) dot.classList.add("active");
            dot.addEventListener("click", scrollTo.bind(null, c.id, i));
            nodes.appendChild(dot);
        }
        nodes.style.display = !showNodes(nodes) || (pages <= 1 && nodes.classList.contains("hide-single-node")) ? "none" : "";
    }

    function scrollTo(id, index) {
        var c = carousels[id];
        if (!c) return;
        var target = Math.max(0, Math.min(Number(index) || 0, lastIndex(c)));
        var changed = target !== c.index;
        c.index = target;
        layout(c);
        if (changed && c.ref) c.ref.invokeMethodAsync("CarouselSlide", target).catch(function () { });
    }

    // A horizontal swipe of 3rem or more turns the carousel by one slide.
    function bindSwipe(c) {
        var inner = document.getElementById(c.id + "-inner");
        if (!inner) return;
        var startX = null;
        c.onDown = function (e) { startX = e.clientX; };
        c.onUp = function (e) {
            if (startX === null) return;
            var dx = e.clientX - startX;
            startX = null;
            if (Math.abs(dx) >= 3 * remPixels()) scrollTo(c.id, c.index + (dx < 0 ? 1 : -1));
        };
        inner.addEventListener("pointerdown", c.onDown);
        inner.addEventListener("pointerup", c.onUp);
    }

    window.addEventListener("resize", function () {
        Object.keys(carousels).forEach(function (id) { layout(carousels[id]); });
    });

    return {
        init: function (id, defaultSlide, dotNetRef, visible, tabpVisible, tablVisible, elasVisible) {
            var c = carousels[id] = {
                id: id, ref: dotNetRef, index: 0, states: {},
                visible: visible, tabp: tabpVisible, tabl: tablVisible, elas: elasVisible
            };
            // The markup may take the id a render after init (a generated Id): wait for it.
            var tries = 0;
            (function start() {
                if (carousels[id] !== c) return;
                if (!document.getElementById(id + "-roll") && tries++ < 50) return setTimeout(start, 100);
                c.index = Math.max(0, Math.min(Number(defaultSlide) || 0, lastIndex(c)));
                bindSwipe(c);
                layout(c);
            })();
        },
        scrollTo: scrollTo,
        setNodeState: function (id, index, correct) {
            var c = carousels[id];
            if (!c) return;
            c.states[index] = correct ? "correct" : "incorrect";
            buildNodes(c);
        },
        addSlide: function (id, slideId) {
            var c = carousels[id];
            if (!c) return;
            layout(c);
            var index = slides(c).findIndex(function (s) { return s.id === slideId || s.id === id + "-" + slideId; });
            if (index >= 0) scrollTo(id, index);
        },
        // A slide pressed (its onmousedown): it becomes the active one and .NET hears of the click.
        setActiveSlide: function (id, slideNum) {
            var c = carousels[id];
            if (!c) return;
            slides(c).forEach(function (s) { s.classList.toggle("active", s.id === id + "-" + slideNum); });
            if (c.ref) c.ref.invokeMethodAsync("CarouselClick", Number(slideNum)).catch(function () { });
        },
        dispose: function (id) {
            var c = carousels[id];
            if (!c) return;
            var inner = document.getElementById(id + "-inner");
            if (inner && c.onDown) {
                inner.removeEventListener("pointerdown", c.onDown);
                inner.removeEventListener("pointerup", c.onUp);
            }
            if (c.ref && c.ref.dispose) c.ref.dispose();
            delete carousels[id];
        }
    };
})();
