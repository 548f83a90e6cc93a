/*
 * Loads four formula records by fixed ids and evaluates them against named character values. Each
 * input is passed as a pair of a name and a value, where the name is the CharacterProperty
 * member's name or "Level", so the formulas must use those variable names. A missing formula falls
 * back to 1 for the exp factor and to 9999 for the HP, MP and weight results.
 */
using MoonSharp.Interpreter;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data
{
    public class CharacterFormulas
    {
        private FormulaItem levelUpAddHP;
        private FormulaItem levelUpAddMP;
        private FormulaItem maxWeight;
        private FormulaItem experience;

        public CharacterFormulas(IDataProvider data)
        {
            maxWeight = data.Get<FormulaItem>("fm_weight");
            levelUpAddHP = data.Get<FormulaItem>("fm_lv_up_add_hp");
            levelUpAddMP = data.Get<FormulaItem>("fm_lv_up_add_mp");
            experience = data.Get<FormulaItem>("fm_exp");
        }

        public float GetExpFactor(Character character)
        {
            // The current Intelligence value is the only input.
            if (experience != null)
            {
                return experience.Evaluate((
                    $"{CharacterProperty.Intelligence}",
                    character.Data[CharacterProperty.Intelligence].Value
                ));
            }
            return 1f;
        }

        public int GetMaxHpByLevel(Character character)
        {
            if (levelUpAddHP != null)
            {
                // Only Physique is passed, not the character's level.
                return levelUpAddHP.EvaluateToInt((
                    $"{CharacterProperty.Physique}",
                    character.Data[CharacterProperty.Physique].Value
                ));
            }
            return 9999;
        }

        public int GetMaxMpByLevel(Character character)
        {
            if (levelUpAddMP != null)
            {
                return levelUpAddMP.EvaluateToInt((
                    $"{CharacterProperty.Neigong}",
                    character.Data[CharacterProperty.Neigong].Value
                ));
            }
            return 9999;
        }

        public int GetMaxWeight(Character character)
        {
            if (maxWeight != null)
            {
                // Three inputs are passed: Neigong, Physique and Level.
                return maxWeight.EvaluateToInt((
                    $"{CharacterProperty.Neigong}",
                    character.Data[CharacterProperty.Neigong].Value
                ), (
                    $"{CharacterProperty.Physique}",
                    character.Data[CharacterProperty.Physique].Value
                ), (
                    $"Level",
                    character.Level
                ));
            }
            return 9999;
        }
    }
}
