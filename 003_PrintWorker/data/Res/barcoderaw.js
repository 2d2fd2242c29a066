// 供 BradenexDataMatrix、BradenexMicroPDF417 调用（接在 bwip-js-min.js 之后一起编译）：
// raw(bcid, text, opts) 用 bwip-js 生成模块矩阵，返回 JSON 文本 [{pixs, pixx, pixy}]，pixs 逐行排列，1 为黑。

// bwip-js 载入字体时要用 atob，V8 没有；函数声明会提升到整段脚本之前
function atob(s) {
    var k = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/", o = "", b = 0, n = 0;
    for (var i = 0; i < s.length; i++) {
        var c = k.indexOf(s.charAt(i));
        if (c < 0) continue;
        b = ((b << 6) | c) & 0xffffff;
        n += 6;
        if (n >= 8) {
            n -= 8;
            o += String.fromCharCode((b >> n) & 255);
        }
    }
    return o;
}

function raw(bcid, text, opts) {
    var r = bwipjs.raw(bcid, text, opts || "");
    for (var i = 0; i < r.length; i++) {
        // 行高倍数（如 micropdf417 的 rowmult）只计入 pixy 时，把每行重复到 pixy 行
        var a = r[i], m = a.pixy * a.pixx / a.pixs.length;
        if (m > 1) {
            var p = [];
            for (var y = 0; y < a.pixy; y++) {
                var from = Math.floor(y / m) * a.pixx;
                p = p.concat(a.pixs.slice(from, from + a.pixx));
            }
            a.pixs = p;
        }
    }
    return JSON.stringify(r);
}
