// CsImageCropper: the image control's preview and crop mask. Each control is keyed by its id
// (CsImageCropperDictId); its elements are {id}-imagecontainer, {id}-imagetemp (the image),
// {id}-cropmask and {id}-cropnode (the resize handle). The crop is kept in the image's natural
// pixels and drawn at the current display scale: the preview shows the cropped area within the
// preview size, cropping shows the whole image within the canvas size with the mask over it.
// The script calls the control back through SetImageCrop (a crop it applied by itself) and
// ToggleCropDisplay (open the crop view).
window.CsImageCropper = (function () {
    "use strict";

    var croppers = {};

    function state(id) {
        id = String(id);
        if (!croppers[id]) {
            croppers[id] = {
                id: id, opts: {}, ref: null, naturalW: 0, naturalH: 0, scale: 1, crop: null,
                maskVisible: false, checkRatio: false, cropState: false, forceCrop: false, src: ""
            };
        }
        return croppers[id];
    }

    function el(st, suffix) {
        return document.getElementById(st.id + "-" + suffix);
    }

    function remPixels() {
        return window.CoreHelpers ? CoreHelpers.remPixels() : 16;
    }

    function isTabp() {
        return window.CoreHelpers ? CoreHelpers.isTabp() : window.innerWidth >= 768;
    }

    function ratioOf(st) {
        var r = parseFloat(st.opts.ratio);
        return r > 0 ? r : null;
    }

    // The largest centred crop of the required ratio (width / height), else the whole image.
    function defaultCrop(st) {
        var w = st.naturalW, h = st.naturalH, r = ratioOf(st);
        if (!r) return { x: 0, y: 0, w: w, h: h };
        var cw = w, ch = w / r;
        if (ch > h) { ch = h; cw = h * r; }
        return { x: (w - cw) / 2, y: (h - ch) / 2, w: cw, h: ch };
    }

    function matchesRatio(st) {
        var r = ratioOf(st);
        return !r || (st.naturalH > 0 && Math.abs(st.naturalW / st.naturalH - r) < 0.01);
    }

    function cropInfo(st) {
        var c = st.crop || defaultCrop(st), s = st.scale || 1;
        return {
            remPixels: remPixels(),
            displayWidth: st.naturalW * s,
            displayHeight: st.naturalH * s,
            displayCropMaskLeft: c.x * s,
            displayCropMaskTop: c.y * s,
            displayCropMaskWidth: c.w * s,
            displayCropMaskHeight: c.h * s,
            naturalWidth: Math.round(st.naturalW),
            naturalHeight: Math.round(st.naturalH),
            naturalCropMaskLeft: Math.round(c.x),
            naturalCropMaskTop: Math.round(c.y),
            naturalCropMaskWidth: Math.round(c.w),
            naturalCropMaskHeight: Math.round(c.h)
        };
    }

    function styleMask(st) {
        var mask = el(st, "cropmask"), node = el(st, "cropnode");
        if (mask) {
            Object.assign(mask.style, {
                position: "absolute", boxSizing: "border-box", border: "1px dashed #fff",
                boxShadow: "0 0 0 9999px rgba(0, 0, 0, 0.5)", cursor: "move", touchAction: "none"
            });
        }
        if (node) {
            Object.assign(node.style, {
                position: "absolute", right: "-0.4rem", bottom: "-0.4rem", width: "0.8rem", height: "0.8rem",
                background: "#fff", border: "1px solid #333", cursor: "nwse-resize", touchAction: "none"
            });
        }
    }

    function layout(st) {
        var container = el(st, "imagecontainer"), img = el(st, "imagetemp"), mask = el(st, "cropmask");
        if (!container || !img) return;
        styleMask(st);
        if (!st.naturalW || !st.naturalH) {
            if (mask) mask.style.display = "none";
            return;
        }
        var rem = remPixels(), o = st.opts, c = st.crop || defaultCrop(st), s;
        container.style.position = "relative";
        container.style.overflow = "hidden";
        img.style.position = "absolute";
        img.style.maxWidth = "none";
        if (st.maskVisible) {
            var maxW = (isTabp() ? o.tabpMaxW : o.maxW) || 21, maxH = (isTabp() ? o.tabpMaxH : o.maxH) || 21;
            s = Math.min(maxW * rem / st.naturalW, maxH * rem / st.naturalH);
            container.style.width = st.naturalW * s + "px";
            container.style.height = st.naturalH * s + "px";
            img.style.left = "0px";
            img.style.top = "0px";
            if (mask) {
                Object.assign(mask.style, {
                    display: "block", left: c.x * s + "px", top: c.y * s + "px", width: c.w * s + "px", height: c.h * s + "px"
                });
            }
        } else {
            var pw = o.previewW || 10, ph = o.previewH || 10;
            s = Math.min(pw * rem / c.w, ph * rem / c.h);
            container.style.width = c.w * s + "px";
            container.style.height = c.h * s + "px";
            img.style.left = -c.x * s + "px";
            img.style.top = -c.y * s + "px";
            if (mask) mask.style.display = "none";
        }
        st.scale = s;
        img.style.width = st.naturalW * s + "px";
        img.style.height = st.naturalH * s + "px";
    }

    function invoke(st, method, arg) {
        if (st.ref) return st.ref.invokeMethodAsync(method, arg).catch(function () { });
        return Promise.resolve();
    }

    function onImageLoaded(st, img) {
        st.naturalW = img.naturalWidth;
        st.naturalH = img.naturalHeight;
        st.crop = defaultCrop(st);
        if (st.checkRatio) {
            // A new upload: one that fits the required ratio (or any image, with none) is
            // taken whole; another opens the crop view on the largest centred crop.
            st.checkRatio = false;
            var mustCrop = st.cropState && !matchesRatio(st);
            st.cropState = false;
            st.maskVisible = mustCrop;
            layout(st);
            invoke(st, "SetImageCrop", cropInfo(st)).then(function () {
                if (mustCrop) return invoke(st, "ToggleCropDisplay", true);
            });
            return;
        }
        if (st.forceCrop) {
            st.forceCrop = false;
            st.maskVisible = true;
        }
        layout(st);
    }

    // Dragging the mask moves the crop; dragging the node resizes it (keeping the ratio).
    function bindPointer(st) {
        var mask = el(st, "cropmask"), node = el(st, "cropnode");
        if (!mask || mask.getAttribute("data-cropper-bound") === "1") return;
        mask.setAttribute("data-cropper-bound", "1");

        function start(event, resizing) {
            if (!st.maskVisible || !st.crop) return;
            event.preventDefault();
            event.stopPropagation();
            var from = { x: event.clientX, y: event.clientY, crop: Object.assign({}, st.crop) };
            function move(e) {
                var s = st.scale || 1, dx = (e.clientX - from.x) / s, dy = (e.clientY - from.y) / s;
                var c = Object.assign({}, from.crop), r = ratioOf(st), min = 20 / s;
                if (resizing) {
                    var w = Math.max(min, Math.min(c.w + dx, st.naturalW - c.x));
                    var h = Math.max(min, Math.min(c.h + dy, st.naturalH - c.y));
                    if (r) {
                        if (w / h > r) w = h * r; else h = w / r;
                    }
                    c.w = w; c.h = h;
                } else {
                    c.x = Math.max(0, Math.min(c.x + dx, st.naturalW - c.w));
                    c.y = Math.max(0, Math.min(c.y + dy, st.naturalH - c.h));
                }
                st.crop = c;
                layout(st);
            }
            function end() {
                document.removeEventListener("pointermove", move);
                document.removeEventListener("pointerup", end);
                document.removeEventListener("pointercancel", end);
            }
            document.addEventListener("pointermove", move);
            document.addEventListener("pointerup", end);
            document.addEventListener("pointercancel", end);
        }

        mask.addEventListener("pointerdown", function (e) { if (e.target !== node) start(e, false); });
        if (node) node.addEventListener("pointerdown", function (e) { start(e, true); });
    }

    window.addEventListener("resize", function () {
        Object.keys(croppers).forEach(function (id) { layout(croppers[id]); });
    });

    return {
        startRenderWatch: function (id, maxW, tabpMaxW, maxH, tabpMaxH, previewW, previewH, isCropping, ratio, simple, dotNetRef) {
            var st = state(id);
            st.opts = {
                maxW: maxW, tabpMaxW: tabpMaxW, maxH: maxH, tabpMaxH: tabpMaxH,
                previewW: previewW, previewH: previewH, ratio: ratio, simple: simple
            };
            st.maskVisible = !!isCropping;
            st.ref = dotNetRef;
        },
        render: function (id, isCropping, dotNetRef) {
            var st = state(id);
            if (dotNetRef) st.ref = dotNetRef;
            st.maskVisible = !!isCropping;
            var img = el(st, "imagetemp");
            if (img) img.onload = function () { onImageLoaded(st, img); };
            bindPointer(st);
            layout(st);
        },
        setImageSrc: function (id, src) {
            var st = state(id), img = el(st, "imagetemp");
            if (!img) return;
            bindPointer(st);
            img.onload = function () { onImageLoaded(st, img); };
            st.src = src || "";
            if (st.src) {
                img.src = st.src;
            } else {
                img.removeAttribute("src");
                st.naturalW = st.naturalH = 0;
                st.crop = null;
                layout(st);
            }
        },
        enableAspectRatioCheckAfterImageLoaded: function (id) {
            state(id).checkRatio = true;
        },
        setCropState: function (id) {
            state(id).cropState = true;
        },
        forceCrop: function (id) {
            state(id).forceCrop = true;
        },
        toggleCropMaskVisibility: function (id, previewW, previewH, ratio, visible) {
            var st = state(id);
            if (previewW) st.opts.previewW = previewW;
            if (previewH) st.opts.previewH = previewH;
            st.opts.ratio = ratio;
            st.maskVisible = !!visible;
            if (!st.crop && st.naturalW) st.crop = defaultCrop(st);
            layout(st);
        },
        reset: function (id) {
            var st = state(id);
            if (st.naturalW) st.crop = defaultCrop(st);
            layout(st);
        },
        exitCropper: function (id) {
            var st = state(id), info = cropInfo(st);
            st.maskVisible = false;
            layout(st);
            return info;
        },
        getImageDimensions: function (id) {
            return cropInfo(state(id));
        },
        clear: function (id) {
            var st = state(id), img = el(st, "imagetemp");
            if (img) img.removeAttribute("src");
            st.naturalW = st.naturalH = 0;
            st.crop = null;
            st.src = "";
            st.maskVisible = st.checkRatio = st.cropState = st.forceCrop = false;
            layout(st);
        }
    };
})();
