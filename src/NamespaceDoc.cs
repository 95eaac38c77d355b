namespace Shell.NET.TextReplace
{
	/// <summary>テキスト置換ライブラリ： Shell.NET.TextReplace (名前空間ドキュメント)</summary>
	class NamespaceDoc
	{
	}
}
