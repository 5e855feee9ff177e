/*
 * Loads icon SVGs from the application's avares Icons assets and caches one SvgImage per Icon in a
 * static concurrent dictionary. Plain lookups load the asset stream on first request. Colored
 * lookups read the SVG text, replace a {parameter} placeholder with a hex color taken from
 * resources, and overwrite the cached entry. GetSvg only reads the cache, and InvalidateCache
 * empties it so the next request reloads from the assets.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Svg.Skia;
using SelmeZa.UI.Controls;
using SelmeZa.UI.Resources;
using SelmeZa.Common.Extensions;

namespace SelmeZa.UI.Helpers;

internal static class SvgLoader
{
	private static readonly ConcurrentDictionary<Icon, SvgImage> Cache = new();

	public static SvgImage? GetOrAddSvg(Icon icon, string iconParameterName, string colorKey)
	{
		var color = ResourcesHelper.GetColorFromResources(colorKey);
		return AddUpdatedIcon(
			Enum.GetName(icon)!,
			icon,
			iconParameterName,
			color.ToString());
	}

	public static SvgImage? GetOrAddSvg(Icon icon)
	{
		// A failed load caches null, so that icon stays null until InvalidateCache runs.
		return Cache.GetOrAdd(icon, LoadSvg);
	}

	public static SvgImage? GetSvg(Icon icon)
	{
		return Cache.GetValueOrDefault(icon);
	}

	public static SvgImage? AddUpdatedIcon(Icon icon, string svgContent)
	{
		// Empty content returns a new, uncached SvgImage and leaves any cached entry for the icon
		// as it was.
		if (svgContent.IsEmpty())
			return new SvgImage();

		var svg = new OpacityAwareSvgImage()
		{
			Source = SvgSource.LoadFromSvg(svgContent)
		};
		
		// Overwrites any existing entry, so the latest recoloring wins.
		Cache.AddOrUpdate(icon, svg, (_, _) => svg);
		return svg;
	}
	
	public static SvgImage? AddUpdatedIcon(string icon, Icon svgIcon, string iconParameterName, string colorResource)
	{
		var color = ParseColorHex(colorResource);
		// Color text that does not parse gives default from ParseColorHex, so the method returns
		// null before opening the asset.
		if(color == default)
			return null;
		
		using Stream stream = AssetLoader.Open(new Uri($"avares://SelmeZa.UI/Icons/{icon}.svg", UriKind.RelativeOrAbsolute));
		using var reader = new StreamReader(stream);
		var text = reader.ReadToEnd();
		var colorHex = color.ToString().ToLower();
		// For example "#ff112233" becomes "#112233": Substring(3) drops the '#' and the two alpha
		// digits.
		if (colorHex.StartsWith("#") && colorHex.Length == 9)
		{
			// Note : Without this, color is "swapped" (AARRGGBB became RRGGBBAA)
			colorHex = "#" + colorHex.Substring(3);
		}
		// Replacing color value
		text = text.Replace($"{{{iconParameterName}}}", colorHex);
		return AddUpdatedIcon(svgIcon, text);
	}

	/// <summary>
	/// Remove cached Svg, allowing to reliquish the hold on the old one, and therefore reload it
	/// https://github.com/AvaloniaUI/Avalonia/issues/20958
	/// </summary>
	public static void InvalidateCache()
	{
		Cache.Clear();
	}

	private static Color ParseColorHex(string color)
	{
		return Color.TryParse(color, out var parsed) ? parsed : default;
	}
	
	private static SvgImage? LoadSvg(Icon icon)
	{
		try
		{
			using Stream stream = AssetLoader.Open(new Uri($"avares://SelmeZa.UI/Icons/{icon}.svg", UriKind.RelativeOrAbsolute));
			return new OpacityAwareSvgImage()
			{
				Source = SvgSource.LoadFromStream(stream)
			};
		}
		catch
		{
			return null;
		}
	}
}
