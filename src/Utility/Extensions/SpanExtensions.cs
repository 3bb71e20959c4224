/*
 * Fluent setters for MAUI Span: each assigns one property on the given span and returns that same
 * span so calls can be chained.
 */
using Microsoft.Maui.Graphics;
using System;

using Span = Microsoft.Maui.Controls.Span;

namespace ObsaLia.Utility.Extensions
{
    public static class SpanExtensions
    {
        public static Span Text(this Span span, string text)
        {
            span.Text = text;
            return span;
        }

        public static Span TextColor(this Span span, Color color)
        {
            span.TextColor = color;
            return span;
        }
    }
}
