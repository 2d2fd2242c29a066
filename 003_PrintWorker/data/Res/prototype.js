// 原型扩展：日期与 .NET 自定义格式互换（jst.js 用）
// "2024-03-05 08:09:10" 这类文本（分隔符不限，时间可省）转为日期，无法解析时抛出异常
String.prototype.toDate = function () {
    var m = /^\s*(\d{4})\D(\d{1,2})\D(\d{1,2})(?:\D+(\d{1,2}):(\d{1,2})(?::(\d{1,2}))?)?/.exec(this);
    if (!m) throw new Error("String '" + this + "' was not recognized as a valid DateTime.");
    return new Date(m[1], m[2] - 1, m[3], m[4] || 0, m[5] || 0, m[6] || 0);
};
// 按 .NET 格式输出：yyyy yy MM M dd d HH H hh h mm m ss s，其余字符原样保留
Date.prototype.format = function (f) {
    var d = this, v = { y: d.getFullYear() % 100, M: d.getMonth() + 1, d: d.getDate(), H: d.getHours(), h: d.getHours() % 12 || 12, m: d.getMinutes(), s: d.getSeconds() };
    return f.replace(/yyyy|([yMdHhms])\1?/g, function (t, c) {
        return t == "yyyy" ? d.getFullYear() : String(v[c]).padStart(t.length, "0");
    });
};
