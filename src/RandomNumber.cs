/*
 * Produces random integers and strings: distinct draws from a pool 0..max_num-1 built by the int
 * constructor, digit sequences from 0 to 9, and uppercase letter strings; every method makes its
 * own Random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FrimsFormDataLib
{
    public class RandomNumber
    {
        /// <summary>
        /// Pool still open to CreateNumbers; only the int constructor fills it, so CreateNumbers
        /// needs that constructor, and the pool shrinks across calls.
        /// </summary>
        private List<int> range;
        public RandomNumber()
        {

        }
        public RandomNumber(int max_num)
        {

            range = new List<int>(max_num);
            for (int i = 0; i < max_num; i++)
            {
                range.Add(i);
            }
        }

        public List<int> CreateNumbers(int count)
        {
            List<int> numbers = new List<int>(count);
            Random rand = new Random();
            int next_num = 0;
            for (int i = 0; i < count; i++)
            {
                // Draws without repeats by removing each pick: with pool [0,1,2,3,4] and Next() =
                // 7, 7 % 5 = 2 picks 2 and leaves [0,1,3,4]; once the pool is empty, the modulo
                // divides by zero.
                next_num = rand.Next() % range.Count;
                numbers.Add(range[next_num]);
                range.RemoveAt(next_num);
            }
            return numbers;
        }

        public List<int> CreateLessTenNumbers(int count)
        {
            List<int> numbers = new List<int>(count);
            Random rand = new Random();
            int next_num = 0;
            for (int i = 0; i < count; i++)
            {
                // Next() is never negative, so % 10 gives 0 to 9; unlike CreateNumbers, repeats
                // are allowed.
                next_num = rand.Next() % 10;
                numbers.Add(next_num);
            }
            return numbers;
        }

        /// <summary>
        /// 小于10从0开始
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public string GetLessTenNumsString(int count)
        {
            StringBuilder sb = new StringBuilder(count);
            Random rand = new Random();
            int next_num = 0;
            for (int i = 0; i < count; i++)
            {
                next_num = rand.Next() % 10;
                sb.Append(next_num);
            }
            return sb.ToString();
        }
        public static string  getRandomLetter(int len)
	    {

            string[] letter = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };

            StringBuilder sb = new StringBuilder(len);
            Random rand = new Random();
            for (int i = 0; i < len; i++)
            {
                 int next_num = rand.Next(26);
                 if (next_num > 25) next_num = 25;
                 sb.Append(letter[next_num]);
            }
            string rnstr = sb.ToString();

		    return rnstr;
	    }

    }
}
