// Stand-in for the scripts of the label preview pages of the maker's web UI, which can't be had here: what
// getElementDataByFieldData(para) (PrintApiService.GetRipeData) needs. Loaded after data\Res\jst.js (Jst.obj, Jst.rows).

// The ripe rows of a DLabel: one object a raw row (a header row and rows, or row objects); a column goes to the
// element of the same name, as its text, or as {value, text} for a barcode. A column that names no element is left out.
function ripeRows(content, dataString) {
    var heads = (Jst.obj(Jst.obj(content).elements) || []).map(function (e) { return Jst.obj(Jst.obj(e).head); });
    return Jst.rows(dataString).map(function (row) {
        var ripe = {};
        heads.forEach(function (h) {
            if (!(h.name in row)) return;
            var v = row[h.name] == null ? "" : String(row[h.name]);
            ripe[h.name] = h.elementType == "barcode" ? { value: v, text: v } : v;
        });
        return ripe;
    });
}

// One HTML page a row: the template's paper in mm, each element's value in its box. A VLabel template (fields) takes
// its values from the program's own scripts (computeData, data\Res\compute.js); a DLabel's from ripeRows.
function htmlPages(content, dataString) {
    var c = Jst.obj(content), paper = Jst.obj(c.paper) || {}, elements = (Jst.obj(c.elements) || []).map(Jst.obj);
    var rows = c.fields ? JSON.parse(computeData(content, dataString, false)) : ripeRows(content, dataString);
    var mm = function (v) { return (Number(v) || 0) + "mm"; };
    var esc = function (s) { return String(s).replace(/&/g, "&amp;").replace(/</g, "&lt;").replace(/>/g, "&gt;"); };
    return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><style>body{margin:0}"
        + ".page{position:relative;overflow:hidden;width:" + mm(paper.width) + ";height:" + mm(paper.height) + "}"
        + ".page+.page{break-before:page}.page div{position:absolute;overflow:hidden}</style></head><body>"
        + rows.map(function (row) {
            return "<div class=\"page\">" + elements.map(function (e) {
                var h = Jst.obj(e.head), p = Jst.obj(e.position) || {}, v = row[h.name];
                if (v == null || p.hidden) return "";
                return "<div style=\"left:" + mm(p.left) + ";top:" + mm(p.top) + ";width:" + mm(p.width) + ";height:" + mm(p.height)
                    + ";font-size:" + mm(p.height * 0.6) + "\">" + esc(typeof v == "object" ? v.value : v) + "</div>";
            }).join("") + "</div>";
        }).join("") + "</body></html>";
}
