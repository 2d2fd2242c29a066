// 标签模板（VLabel）的计算：字段、组合变量、模板脚本，与 C# 的 Bradenex.VLabel.BradenexLabel 相同
// content: 模板内容（fields、variables、elements、labelHead 可为对象或 JSON 文本）
function Jst(content) {
    var c = Jst.obj(content);
    this.fields = Jst.obj(c.fields) || {};
    this.variables = Jst.obj(c.variables) || {};
    this.heads = (Jst.obj(c.elements) || []).map(function (e) { return Jst.obj(Jst.obj(e).head); });
    this.afterCompute = (Jst.obj(c.labelHead) || {}).afterCompute;
}
Jst.obj = function (x) { return typeof x == "string" ? JSON.parse(x || "null") : x; };
// 模板脚本在 CS（字段读写）与 $（字段值）下求值，返回最后一个表达式的值
Jst.run = new Function("CS", "$", "return eval(arguments[2])");
// 原始数据：[{字段: 值}] 或 [[表头], [值]...]
Jst.rows = function (raw) {
    var d = Jst.obj(raw);
    return Array.isArray(d[0]) ? d.slice(1).map(function (r) {
        var o = {};
        d[0].forEach(function (k, i) { o[k] = r[i]; });
        return o;
    }) : d;
};
// 只给模板中已有的字段赋值，其余键忽略；未出现的字段保留原值
Jst.prototype.setRow = function (row) {
    for (var k in row) if (this.fields[k]) this.fields[k].value = row[k] == null ? "" : String(row[k]);
};
Jst.prototype.get = function (n) {
    if (!this.fields[n]) throw new Error("The base variable " + n + " does not exist");
    return String(this.fields[n].value == null ? "" : this.fields[n].value);
};
// 计算组合变量（按名称排序），再执行模板的 afterCompute 脚本
Jst.prototype.compute = function () {
    var self = this, $ = {}, CS = { getValue: this.get.bind(this), setValue: function (n, v) { self.get(n); self.fields[n].value = v; } };
    CS.GetValue = CS.getValue; CS.SetValue = CS.setValue;
    for (var k in this.fields) $[k] = this.get(k);
    this.values = {};
    Object.keys(this.variables).sort().forEach(function (n) {
        self.values[n] = self.variables[n].map(function (s) {
            var t = s.type, v = s.value, r;
            if (t == "fixed") return v;
            if (t == "symbol") return { BR: "\n" }[v];
            if (t == "field") {
                r = self.get(v);
                return self.fields[v].type == "date" && s.format && r ? r.toDate().format(s.format) : r;
            }
            if (t == "script" || t == "scriptBlock") {
                r = Jst.run(CS, $, t == "script" ? v : "(() => {" + v + "})()");
                return r == null ? "" : r;
            }
            if (t) throw new Error("Unsupported section type: " + t);
            return "";
        }).join("");
    });
    if (this.afterCompute) Jst.run(CS, $, "(() => {" + this.afterCompute + "})()");
};
// 元素引用的文本：字段（日期按 rule_date_format 整形）优先，其次组合变量
Jst.prototype.text = function (n) {
    var f = this.fields[n], v;
    if (f) {
        v = this.get(n);
        return f.type == "date" && f.rule_date_format && /^\d{4}-\d\d-\d\d( \d\d:\d\d:\d\d)?$/.test(v) ? v.toDate().format(f.rule_date_format) : v;
    }
    if (n in this.values) return this.values[n];
    throw new Error("Element refers to a variable (" + n + ") that does not exist");
};
// 成品数据的一行：{元素名: {value, scan}}，只含引用了字段或变量的元素，scan 为空时省略
Jst.prototype.ripe = function () {
    var o = {}, self = this;
    this.heads.forEach(function (h) {
        if (!h.valueRef && !h.scanRef) return;
        var e = o[h.name] = { value: h.valueRef ? self.text(h.valueRef) : "" }, s = h.scanRef ? self.text(h.scanRef) : "";
        if (s) e.scan = s;
    });
    return o;
};
