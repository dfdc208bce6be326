// ChartHelpers: the dashboard's pie and trend-line charts, drawn with Chart.js (Chart.min.js,
// loaded by the BackOffice host) into a canvas made inside the chart's element. The data come
// as Google-style tables: a header row, then one row per slice or per point. The activity line
// charts draw on a canvas of their own, given its labels and one count per label.
window.ChartHelpers = (function () {
    "use strict";

    var charts = {};

    function canvasIn(id) {
        var host = document.getElementById(String(id));
        if (!host || !window.Chart) return null;
        disposeChart(id);
        host.innerHTML = "";
        var canvas = document.createElement("canvas");
        host.appendChild(canvas);
        return canvas;
    }

    function disposeChart(id) {
        if (charts[id]) {
            charts[id].destroy();
            delete charts[id];
        }
    }

    // The chart's element may still be on its way into the page (the components call right after
    // StateHasChanged), so the draw waits for it over the next frames.
    function whenThere(draw) {
        return function (id) {
            var args = arguments, tries = 20;
            (function attempt() {
                if (document.getElementById(String(id)) && window.Chart) draw.apply(null, args);
                else if (tries-- > 0) window.requestAnimationFrame(attempt);
            })();
        };
    }

    // A line chart on the canvas with this id, once the canvas is in the page (see whenThere).
    var drawLineChart = whenThere(function (canvasId, labels, data, yAxisLabel) {
        var canvas = document.getElementById(String(canvasId));
        disposeChart(canvasId);
        charts[canvasId] = new Chart(canvas.getContext("2d"), {
            type: "line",
            data: {
                labels: labels || [],
                datasets: [{
                    data: data || [],
                    borderColor: "#00A8EB",
                    backgroundColor: "rgba(0, 168, 235, 0.15)",
                    pointRadius: 2,
                    lineTension: 0.3
                }]
            },
            options: {
                legend: { display: false },
                animation: { duration: 400 },
                scales: {
                    yAxes: [{
                        ticks: { beginAtZero: true, precision: 0 },
                        scaleLabel: { display: !!yAxisLabel, labelString: yAxisLabel || "" }
                    }]
                }
            }
        });
    });

    function remPixels() {
        return window.CoreHelpers ? CoreHelpers.remPixels() : 16;
    }

    return {
        createGooglePieChart: whenThere(function (id, data, colors) {
            var canvas = canvasIn(id);
            if (!canvas) return;
            var rows = (data || []).slice(1);
            charts[id] = new Chart(canvas.getContext("2d"), {
                type: "doughnut",
                data: {
                    labels: rows.map(function (r) { return r[0]; }),
                    datasets: [{
                        data: rows.map(function (r) { return Math.max(0, Number(r[1]) || 0); }),
                        backgroundColor: colors || [],
                        borderWidth: 0
                    }]
                },
                options: {
                    cutoutPercentage: 70,
                    legend: { display: false },
                    tooltips: { enabled: rows.some(function (r) { return r[0]; }) },
                    animation: { duration: 400 },
                    maintainAspectRatio: true
                }
            });
        }),
        createGoogleTrendLineChart: whenThere(function (id, dataSet, colors, lineSizeRems, leftWidthRems, bottomWidthRems, leftAxisTitle, bottomAxisTitle) {
            var canvas = canvasIn(id);
            if (!canvas) return;
            var header = (dataSet && dataSet[0]) || [], rows = (dataSet || []).slice(1), rem = remPixels();
            var datasets = header.slice(1).map(function (name, i) {
                var color = (colors && colors[i]) || "#00A8EB";
                return {
                    label: name,
                    data: rows.map(function (r) { return Number(r[i + 1]) || 0; }),
                    borderColor: color,
                    backgroundColor: color,
                    borderWidth: (lineSizeRems || 0.35) * rem,
                    pointRadius: 0,
                    fill: false,
                    lineTension: 0.3
                };
            });
            charts[id] = new Chart(canvas.getContext("2d"), {
                type: "line",
                data: { labels: rows.map(function (r) { return r[0]; }), datasets: datasets },
                options: {
                    legend: { display: datasets.length > 1, position: "bottom" },
                    scales: {
                        yAxes: [{
                            ticks: { beginAtZero: true, precision: 0 },
                            scaleLabel: { display: !!leftAxisTitle, labelString: leftAxisTitle || "" },
                            afterFit: function (scale) { if (leftWidthRems) scale.width = leftWidthRems * rem; }
                        }],
                        xAxes: [{
                            scaleLabel: { display: !!bottomAxisTitle, labelString: bottomAxisTitle || "" },
                            afterFit: function (scale) { if (bottomWidthRems) scale.height = Math.max(scale.height, bottomWidthRems * rem); }
                        }]
                    }
                }
            });
        }),
        disposeGoogleChart: function (id) {
            disposeChart(id);
        },
        initLineChart: function (canvasId, labels, data, yAxisLabel) {
            drawLineChart(canvasId, labels, data, yAxisLabel);
        },
        renderChart: function (canvasId, labels, data, yAxisLabel) {
            var chart = charts[canvasId];
            if (!chart || chart.canvas !== document.getElementById(String(canvasId))) {
                drawLineChart(canvasId, labels, data, yAxisLabel);
                return;
            }
            chart.data.labels = labels || [];
            chart.data.datasets[0].data = data || [];
            chart.options.scales.yAxes[0].scaleLabel = { display: !!yAxisLabel, labelString: yAxisLabel || "" };
            chart.update();
        }
    };
})();
