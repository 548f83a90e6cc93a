/*
 * Declares a class holding an OutputNodeParser field and nothing else.
 */
using System;
using Fenratro.Flow;

namespace Fenratro.Data.Converter.NodeParser
{
    class OutputNodeParserListenerA
    {
        OutputNodeParser parser;
    }
}
