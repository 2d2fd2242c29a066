/*
 * Works out how the text of one label element wraps into lines and how tall each line is, and
 * returns the result as JSON. The element, paper, fields and variables are parsed from JSON
 * strings. The variable named by the element's ValueRef is found by a case-insensitive match. Text
 * is measured on an off-screen bitmap at the paper's resolution. If that variable has sections
 * with fonts, each section is computed with its own font. Otherwise the plain value is measured in
 * the element font. Each line becomes a map with its height in millimetres and a list of word/font
 * entries.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using BradeNex.Framework.Config;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using Bradenex.VLabel;
using Microsoft.ClearScript.V8;
using PrintWorker.ClearScript;
using PrintWorker.Controller;

namespace PrintWorker.VLabel
{
	public class ForClearScript
	{
		public string CalcMultiLineAndHeight(string eleJsonString, string value, string paperString, string fieldsString, string variablesString)
		{
			List<HashMap> result = new List<HashMap>();
			HashMap _element = UtilJson.DeserializeToHashMap(eleJsonString);
			BradenexLabelElement eForV2 = new BradenexLabelElement(_element, paperString, "");

			HashMap _paper = UtilJson.DeserializeToHashMap(paperString);
			// point is used as dots per inch: millimetre sizes become pixels through multiplying
			// by point and dividing by 25.4, and back the other way. A paper without "point" gives
			// 0, which makes those sizes 0.
			int point = _paper.GetInt("point", 0);

			//編集用に作り替えた箇所・ここから
			Dictionary<string, BradenexLabelField> dicFields = JsonSerializer.Deserialize<Dictionary<string, BradenexLabelField>>(fieldsString, GlobalConfig.DeserializerOptions);

			ElementText txtStyle = eForV2.text;
			string valueRef = eForV2.head.ValueRef;

			// Keys are visited in the dictionary's sort order, and the first case-insensitive
			// match wins. If nothing matches, v stays null and the plain-text branch is used.
			var dicV = JsonSerializer.Deserialize<SortedDictionary<string, List<BradenexLabelSection>>>(variablesString, GlobalConfig.DeserializerOptions);

			BradenexLabelVariable v = null;

			foreach (var entry in dicV)
			{
				if (entry.Key.Equals(valueRef, System.StringComparison.OrdinalIgnoreCase))
				{
					v = new BradenexLabelVariable
					{
						Name = entry.Key,
						ListSection = entry.Value
					};
					break;
				}
			}
			//編集用に作り替えた箇所・ここまで

			StringFormat sf = new StringFormat(StringFormat.GenericTypographic)
			{
				Alignment = txtStyle.Format.Alignment,
				LineAlignment = txtStyle.Format.LineAlignment,
				FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip | txtStyle.Format.FormatFlags,
			};
			// The StringFormat above adds NoWrap and NoClip, so every measurement is one unwrapped
			// line; the wrapping is done by hand below. For example, a 50 mm wide paper at 203
			// gives 50*203/25.4 = 399.6, truncated to 399 pixels.
			Bitmap bitmap = new Bitmap((int)(_paper.GetFloat("width", 0) * point / 25.4f), (int)(_paper.GetFloat("height", 0) * point / 25.4f));
			bitmap.SetResolution(point, point);
			Graphics g = ElementBase64.CreateGraphics(bitmap);
			// The usable width is the element width minus its left and right margins, in pixels.
			// For example, 40 mm with 2 mm margins at 203 gives 36*203/25.4 ≈ 287.7, so 287.
			int maxWidth = (int)((eForV2.position.Width - eForV2.position.MarginLeft - eForV2.position.MarginRight) * point / 25.4f);

			// fonts が有効　and variables 列のセクションに　font が設定されて　いるなら
			if (v != null && dicFields != null && v.HasFont())
			{
				// 1行分の 文字列 と フォントのリスト
				List<(string word, Font font)> line = new List<(string word, Font font)>();
				// 改行込みの パックされてる [ [1行分1],[1行分2],[1行分3] ]
				List<List<(string word, Font font)>> lineArray = new List<List<(string word, Font font)>>();

				List<(string word, Font font)> listWords;

				var engine = JsEnginePool.GetEngine();

				//セクションで定義されているフォントで分割する
				List<(string word, Font font)> words = new List<(string word, Font font)>();
				for (var i = 0; i < v.ListSection.Count; i++)
				{
					BradenexLabelSection section = (BradenexLabelSection)v.ListSection[i];
					// Sections with an empty type are skipped. Each remaining section gives one
					// text/font pair, with the element font passed in as its default.
					if (section.Type.Length > 0)
					{
						(string word, Font font) wf = section.Compute(engine, dicFields, txtStyle.Font, 1);
						string word = wf.word;
						Font font = wf.font;
						words.Add((word, font));
					}
				}
				listWords = BradenexLabel.TextToArray(words, true);

				for (int i = 0; i < listWords.Count; i++)
				{
					string word = listWords[i].word.ToString();
					Font font = listWords[i].font;
					// A "\n" unit always closes the current line, even when it is empty, so
					// "a\n\nb" becomes three lines: a, an empty line, and b.
					if (word.Equals("\n"))   // 改行(\n)だったら
					{
						if (line != null)
						{
							lineArray.Add(line);            // 現時点でのlineをリストに追加して
							line = new List<(string word, Font font)>();         // 次行用に初期化する
						}
						continue;
					}
					else
					{
						// lineに単語を追加してみて、幅判定する
						if (BradenexLabel.MeasureWidth(g, line, listWords[i], sf) > maxWidth)     // lineからはみ出したら
						{
							if (line.Count == 0)                     // まだ1単語も乗ってないなら
							{

								List<(string word, Font font)> oneList = new List<(string word, Font font)>
								{
									(word, font)
								};
								lineArray.Add(oneList);      // 行に追加確定する
							}
							else                                    // 1単語でも乗っていたら
							{
								lineArray.Add(line);             // 現時点でのlineをリストに追加して
								line = new List<(string word, Font font)>();         // 次行用に初期化する
								line.Add((word, font));                  // 次行1単語目に追加する
							}
						}
						else
						{
							//lineに単語を追加
							line.Add((word, font));
						}
					}
				}

				// Only a non-empty last line is kept, so a trailing "\n" does not add an extra
				// empty line.
				if (line.Count != 0)
					lineArray.Add(line);          // 最終行をリストに追加

				float height = 0;										// このページの高さ

				for (int i = 0; i < lineArray.Count; i++)      // ページに乗った行を1行ずつ出していく
				{
					// In the mixed-font branch, each line is measured on its own, and the height
					// is converted from pixels back to millimetres.
					height = BradenexLabel.MeasureHeight(g, lineArray[i], sf);

					HashMap _hashMapL = new HashMap();
					_hashMapL.Add("height", height * 25.4f / point);                     // 行高さ保存しておく

					HashMap[] _hashMapWords = new HashMap[lineArray[i].Count];
					for (int j = 0; j < lineArray[i].Count; j++)
					{
						_hashMapWords[j] = new HashMap();
						_hashMapWords[j].Add("word", lineArray[i][j].word);
						_hashMapWords[j].Add("font", lineArray[i][j].font);
					}
					_hashMapL.Add("words", _hashMapWords);

					result.Add(_hashMapL);
				}
			}
			else
			{
				string word;
				string line = "";
				List<string> lineArray = new List<string>();

				// The plain branch wraps the passed value with the element font and ignores the
				// variable's sections.
				List<string> listWords = BradenexLabel.TextToArray(value, true);

				for (int i = 0; i < listWords.Count; i++)
				{
					word = listWords[i].ToString();
					if (word.Equals("\n"))  // 改行(\n)だったら
					{
						if (line != null)
						{
							lineArray.Add(line);            // 現時点でのlineをリストに追加して
							line = "";                      // 次行用に初期化する
						}
						continue;
					}
					else
					{
						// lineに文字を追加してみて、幅判定する
						if (g.MeasureString(line + word, txtStyle.Font, 0, sf).Width > maxWidth)     // lineからはみ出したら
						{
							if (line.Equals(""))                     // まだ1文字も乗ってないなら
							{
								lineArray.Add(word);         // 行に追加確定する
							}
							else                                    // 1文字でも乗っていたら
							{
								lineArray.Add(line);             // 現時点でのlineをリストに追加して
								line = word;                    // 次行1文字目に追加する
							}
						}
						else
						{
							// lineに文字を追加する
							line += word;
						}
					}
				}
				if (!line.Equals(""))
					lineArray.Add(line);          // 最終行をリストに追加

				float height = 0;										// このページの高さ
				// Every line in this branch gets the height of the first line. With no lines,
				// nothing is added.
				if (lineArray.Count > 0)
				{
					height = g.MeasureString(lineArray[0], txtStyle.Font).Height;
				}

				for (int i = 0; i < lineArray.Count; i++)      // ページに乗った行を1行ずつ出していく
				{
					HashMap _hashMapL = new HashMap();
					_hashMapL.Add("height", height * 25.4f / point);                     // 行高さ保存しておく

					HashMap[] _hashMapWords = new HashMap[1];
					_hashMapWords[0] = new HashMap();
					_hashMapWords[0].Add("word", lineArray[i]);
					_hashMapWords[0].Add("font", txtStyle.Font);
					_hashMapL.Add("words", _hashMapWords);

					result.Add(_hashMapL);

				}
			}

			g.Dispose();
			bitmap.Dispose();

			// Empty input yields an empty JSON array.
			return JsonSerializer.Serialize(result);
		}
	}
}
