// 分组（帳票）标签：换行文本超出元素高度时，接到后续标签上打印（/LabelPrint、/EmbeddedPrint 的 PrintGroupLabel）
// group: 标签编码的 JSON 数组，第一张用 group[0]，续页依次用后面的编码，最后一个重复使用
// allLabels: {编码: 模板内容}；data: 原始数据 [{字段: 值}] 或 [[表头], [值]...]
// fcs: ForClearScript，用它的 CalcMultiLineAndHeight 分行；未给出时不分页
// 返回 {newLabel: [模板 JSON], newData: [一行数据的 JSON]}，每项打印一张标签
function calcReportLabelByPW(group, allLabels, data, fcs) {
    var P = function (x) { return typeof x == "string" ? JSON.parse(x || "null") : x; };
    var codes = P(group), labels = P(allLabels), rows = P(data), out = { newLabel: [], newData: [] };
    if (Array.isArray(rows[0])) rows = rows.slice(1).map(function (r) {
        var o = {};
        rows[0].forEach(function (k, i) { o[k] = r[i]; });
        return o;
    });
    // 元素引用的文本：字段值，或由固定、符号、字段、脚本片段组成的组合变量（脚本可用 $ 与 CS.getValue）
    function text(ref, $, vars) {
        var CS = { getValue: function (n) { return $[n]; } };
        CS.GetValue = CS.getValue;
        return ref in $ ? $[ref] : (vars[ref] || []).map(function (s) {
            return s.type == "fixed" ? s.value : s.type == "symbol" ? "\n" : s.type == "field" ? $[s.value] : s.type ? eval(s.type == "script" ? s.value : "(() => {" + s.value + "})()") : "";
        }).join("");
    }
    rows.forEach(function (row) {
        for (var p = 0, rest = {}; p == 0 || Object.keys(rest).length; p++) {
            var c = JSON.parse(JSON.stringify(P(labels[codes[Math.min(p, codes.length - 1)]]))), fields = P(c.fields) || {}, vars = P(c.variables) || {}, $ = {}, next = {};
            for (var k in fields) $[k] = fields[k].value = String((k in row ? row[k] : fields[k].value) ?? "");
            if (fcs) c.elements = P(c.elements).map(function (e) {
                e = P(e);
                var h = P(e.head), t = P(e.text), lines, n = 0, y = 0, secs = [];
                var font = (vars[h.valueRef] || []).some(function (s) { return s.sectionFont; });
                if (!t || !t.wordWrap || !h.valueRef) return e;
                lines = p ? rest[h.name] || [] : JSON.parse(fcs.CalcMultiLineAndHeight(JSON.stringify(e), text(h.valueRef, $, vars), JSON.stringify(P(c.paper)), JSON.stringify(fields), JSON.stringify(vars)));
                while (n < lines.length && (n == 0 || y + lines[n].height <= P(e.position).height)) y += lines[n++].height;
                lines.slice(0, n).forEach(function (l, i) {
                    if (i) secs.push({ type: "symbol", value: "BR" });
                    l.words.forEach(function (w) {
                        var f = w.font;
                        secs.push({ type: "fixed", value: w.word, sectionFont: font ? { name: f.Name, size: String(f.Size), bold: f.Bold, italic: f.Italic, through: f.Strikeout, underline: f.Underline } : null });
                    });
                });
                if (n < lines.length) next[h.name] = lines.slice(n);
                vars[h.valueRef = "~" + h.name] = secs;
                e.head = h;
                return e;
            });
            c.variables = vars;
            out.newLabel.push(JSON.stringify(c));
            out.newData.push(JSON.stringify([row]));
            rest = next;
        }
    });
    return out;
}
