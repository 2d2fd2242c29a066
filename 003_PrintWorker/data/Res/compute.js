// 原始数据 → 成品数据（RawMonitor、/LabelPrint/GetCombineVariantData）
// content: 模板内容；raw: 原始数据 JSON；cv: false 时每行为 {元素名: {value, scan}}，true 时每行为 {组合变量名: 值}
// 返回 JSON 文本
function computeData(content, raw, cv) {
    var t = new Jst(content);
    return JSON.stringify(Jst.rows(raw).map(function (row) {
        t.setRow(row);
        t.compute();
        return cv ? t.values : t.ripe();
    }));
}
