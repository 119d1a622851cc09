// Working replacement for the version-control client: tells which revision last changed each
// line of a file.
using System;

using Codice.Client.Commands;

namespace PlasticSCM.PlasticVSExtensibility.Commands
{
    /// <summary>
    /// Walks the revisions in order. Lines a revision keeps from the one before (the longest
    /// common subsequence of the two) keep their annotation; the others take the new revision.
    /// </summary>
    internal static class LineAnnotator
    {
        internal static AnnotatedLine[] Apply(
            AnnotatedLine[] previous, string[] lines, int revision, string author, DateTime date)
        {
            AnnotatedLine[] result = new AnnotatedLine[lines.Length];

            // The common head and tail are matched first, so the table below only spans the
            // changed middle: most revisions touch a few lines of a long file.
            int start = 0;
            while (start < previous.Length && start < lines.Length &&
                previous[start].Text == lines[start])
            {
                result[start] = previous[start];
                start++;
            }

            int previousEnd = previous.Length;
            int linesEnd = lines.Length;
            while (previousEnd > start && linesEnd > start &&
                previous[previousEnd - 1].Text == lines[linesEnd - 1])
            {
                result[linesEnd - 1] = previous[previousEnd - 1];
                previousEnd--;
                linesEnd--;
            }

            int n = previousEnd - start;
            int m = linesEnd - start;

            // common[i, j] is the length of the longest common subsequence of the middles from
            // previous line i and new line j on.
            int[,] common = new int[n + 1, m + 1];
            for (int i = n - 1; i >= 0; i--)
            {
                for (int j = m - 1; j >= 0; j--)
                {
                    if (previous[start + i].Text == lines[start + j])
                        common[i, j] = common[i + 1, j + 1] + 1;
                    else
                        common[i, j] = Math.Max(common[i + 1, j], common[i, j + 1]);
                }
            }

            int a = 0;
            int b = 0;
            while (b < m)
            {
                if (a < n && previous[start + a].Text == lines[start + b])
                {
                    result[start + b] = previous[start + a];
                    a++;
                    b++;
                }
                else if (a < n && common[a + 1, b] >= common[a, b + 1])
                {
                    a++;
                }
                else
                {
                    result[start + b] = new AnnotatedLine(revision, author, date, lines[start + b]);
                    b++;
                }
            }

            return result;
        }
    }
}
