// VimeoHelpers: joins a video block's Vimeo player (the iframe "{id}-vimeo") to .NET, which hears
// "VideoWatched" when the video ends. Vimeo's player script (the global Vimeo) may be missing, as when
// player.vimeo.com can't be reached: the block then stays a plain iframe and nothing is reported.
window.VimeoHelpers = (function () {
    "use strict";

    var players = {};

    return {
        initVideo: function (id, dotNetRef) {
            var frame = document.getElementById(id + "-vimeo");
            if (!frame || !window.Vimeo || !window.Vimeo.Player) return false;
            var player = new window.Vimeo.Player(frame);
            players[id] = player;
            player.on("ended", function () {
                dotNetRef.invokeMethodAsync("VideoWatched").catch(function () { });
            });
            return true;
        }
    };
})();
