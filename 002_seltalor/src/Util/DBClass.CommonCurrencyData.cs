/*
 * Seeds the shared currency list inside a caller-supplied MySQL transaction. It runs three steps
 * in order on that transaction: first a character-set conversion of common_currency, then one
 * multi-row INSERT of all currencies, then a single UPDATE that rewrites one symbol. Each step
 * goes through MySqlUtil.ExecuteNonQueryAsync, and the method stops at the first step that reports
 * a negative count. It never commits or rolls back, so whether the earlier steps stay applied is
 * up to whoever owns the transaction.
 */
using MySqlConnector;
using System;
using System.Threading.Tasks;
using System.Windows;
namespace seltalor.Util
{
    internal partial class DBClass
    {

        /// <summary>
        /// Returns true only when all three statements ran without a negative count and without an
        /// exception. Any other outcome gives false, and the steps already run are left inside the
        /// transaction. Because the exception is caught here, a caller sees a plain false and has
        /// no error object to inspect.
        /// </summary>
        private static async Task<bool> InsertCommonCurrencyData(MySqlTransaction tran)
        {
            // Stays false on every early return and in the catch block. Only the last line of the
            // try block sets it to true.
            bool success = false;
            string strSql = "";
            try
            {
                // The table is switched to utf8mb4 before any data goes in, because many symbols
                // below are multi-byte characters outside the basic range (for example '₱', '€',
                // '₹' and the Arabic-script entries). In MySQL, utf8mb4 covers all of Unicode,
                // while narrower character sets can reject or garble such characters.
                strSql += "ALTER TABLE common_currency CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;";
                strSql += " ALTER TABLE common_currency CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;";
                // Both ALTER statements are sent as one semicolon-separated string in a single
                // call.
                int count = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                // A negative count is the only result treated as failure. A count of zero passes,
                // so an ALTER that reports no affected rows does not stop the seeding.
                if (count < 0)
                {
                    return false;
                }

                // row_id values are given explicitly and are not contiguous. They jump from 47 to
                // 54, from 71 to 85, from 140 to 165 and so on, so anything that looks up a
                // currency by row_id must use these exact numbers, not positions in the list.
                // Every row uses owner_id -1. Every format_id is 0 except IDR, which has 1.
                // Several rows (BTC, BCH, ECS, EEK, ETH, LVL, LTC, MRO, SVC, STD, CLF, VEF) insert
                // NULL for currency_symbol, so code that reads symbols has to allow for null. The
                // string is verbatim (@), so the line breaks and indentation are sent to the
                // server as whitespace, which SQL ignores between value tuples. Inside this
                // literal, a value with an apostrophe would end its single-quoted SQL string
                // early. That is why row 247 is written here as 'so m' and corrected by the next
                // statement.
                strSql = @"INSERT INTO common_currency(row_id,owner_id,currency_code,currency_symbol,currency_name,format_id) VALUES
                            (1, -1, 'USD', '$', 'US Dollar', 0),
                            (2, -1, 'CNY', '¥', 'Chinese Yuan Renminbi', 0),
                            (3, -1, 'IDR', 'Rp', 'Indonesia Rupiah', 1),
                            (4, -1, 'HKD', '$', 'Kong Kong Dollar', 0),
                            (5, -1, 'MOP', '$', 'Macanese Pataca', 0),
                            (6, -1, 'PHP', '₱', 'Philippine Peso', 0),
                            (7, -1, 'CAD', '$', 'Canadian Dollar', 0),
                            (8, -1, 'EUR', '€', 'Euro', 0),
                            (9, -1, 'AED', 'د.إ', 'Emirati Dirham', 0),
                            (10, -1, 'FJD', '$', 'Fiji Dollar', 0),
                            (11, -1, 'INR', '₹', 'Indian Rupee', 0),
                            (12, -1, 'NGN', '₦', 'Nigeria Naira', 0),
                            (13, -1, 'JPY', '¥', 'Japanese Yen', 0),
                            (14, -1, 'GBP', '£', 'Pound Sterling', 0),
                            (15, -1, 'AUD', '$', 'Australian Dollar', 0),
                            (16, -1, 'NZD', '$', 'New Zealand Dollar', 0),
                            (17, -1, 'SGD', 'S$', 'Singapore Dollar', 0),
                            (18, -1, 'MYR', 'RM', 'Malaysian Ringgit ', 0),
                            (19, -1, 'MMK', 'Ks', 'Myanmar Kyat ', 0),
                            (20, -1, 'VND', '₫', 'Vietnamese Dong', 0),
                            (21, -1, 'PKR', 'Rs', 'Pakistani Rupee', 0),
                            (22, -1, 'BDT', '৳', 'Bangladeshi Taka', 0),
                            (23, -1, 'SBD', '$', 'Solomon Islander Dollar ', 0),
                            (24, -1, 'SRD', '$', 'Surinamese Dollar', 0),
                            (25, -1, 'SAR', '﷼', 'Saudi Arabian Riyal', 0),
                            (26, -1, 'IQD', 'ع.د', 'Iraqi Dinar', 0),
                            (27, -1, 'MUR', '₨', 'Mauritian Rupee ', 0),
                            (28, -1, 'ZWL', '$', 'Zimbabwean Dollar ', 0),
                            (29, -1, 'SCR', '₨', 'Seychellois Rupee', 0),
                            (30, -1, 'CHF', 'Fr.', 'Swiss Franc', 0),
                            (31, -1, 'ZAR', 'R', 'South African Rand', 0),
                            (32, -1, 'SEK', 'Kr', 'Swedish Krona', 0),
                            (33, -1, 'NOK', 'kr', 'Norwegian Krone', 0),
                            (34, -1, 'PLN', 'zł', 'Polish Zloty', 0),
                            (35, -1, 'DKK', 'kr', 'Danish Krone', 0),
                            (36, -1, 'RUB', '₽', 'Russian Ruble', 0),
                            (37, -1, 'TRY', '₺', 'Turkish Lira', 0),
                            (38, -1, 'AFN', '؋', 'Afghan Afghani', 0),
                            (39, -1, 'DZD', 'د.ج', 'Algerian Dinar', 0),
                            (40, -1, 'ARS', '$', 'Argentine Peso', 0),
                            (41, -1, 'AWG', 'ƒ', 'Aruban Florin', 0),
                            (42, -1, 'AZN', '₼', 'Azerbaijani Manat', 0),
                            (43, -1, 'BSD', '$', 'Bahamian Dollar', 0),
                            (44, -1, 'BHD', '.د.ب', 'Baharaini Dinar', 0),
                            (45, -1, 'BBD', '$', 'Barbadian Dollar', 0),
                            (46, -1, 'BYN', 'Br', 'Belarusian Ruble', 0),
                            (47, -1, 'BZD', '$', 'Belize Dollar', 0),
                            (54, -1, 'BMD', '$', 'Bermudian Dollar', 0),
                            (55, -1, 'BTN', 'Nu.', 'Bhutanese Ngultrum', 0),
                            (56, -1, 'BTC', NULL, 'Bitcoin', 0),
                            (57, -1, 'BCH', NULL, 'Bitcoin Cash', 0),
                            (58, -1, 'VES', 'Bs.', 'Bolívar Soberano', 0),
                            (59, -1, 'BOB', 'Bs.', 'Bolivian Boliviano', 0),
                            (60, -1, 'BAM', 'KM', 'Bosnian Convertible Marka', 0),
                            (61, -1, 'BWP', 'P', 'Botswana Pula', 0),
                            (62, -1, 'BRL', 'R$', 'Brazilian Real', 0),
                            (63, -1, 'BND', '$', 'Brunei Dollar', 0),
                            (64, -1, 'BGN', 'лв.', 'Bulgarian Lev', 0),
                            (65, -1, 'BIF', 'Fr', 'Burundian Franc', 0),
                            (66, -1, 'KHR', '៛', 'Cambodian Riel', 0),
                            (67, -1, 'CVE', '$', 'Cape Verdean Escudo', 0),
                            (68, -1, 'KYD', '$', 'Cayman Islands Dollar', 0),
                            (69, -1, 'XAF', 'Fr', 'Central African CFA Franc', 0),
                            (70, -1, 'CLP', '$', 'Chilean Peso', 0),
                            (71, -1, 'COP', '$', 'Colombian Peso', 0),
                            (85, -1, 'KMF', 'Fr', 'Comorian Franc', 0),
                            (86, -1, 'CDF', 'Fr', 'Congolese Franc', 0),
                            (87, -1, 'CRC', '₡', 'Costa Rican Colón', 0),
                            (88, -1, 'HRK', 'kn', 'Croatian Kuna', 0),
                            (89, -1, 'CUP', '$', 'Cuban Peso', 0),
                            (90, -1, 'CZK', 'Kč', 'Czech Koruna', 0),
                            (91, -1, 'DJF', 'Fr', 'Djiboutian Franc', 0),
                            (92, -1, 'STN', 'Db', 'Dobra', 0),
                            (93, -1, 'DOP', '$', 'Dominican Peso', 0),
                            (94, -1, 'XCD', '$', 'East Caribbean Dollar', 0),
                            (95, -1, 'ECS', NULL, 'Ecuador Sucre', 0),
                            (96, -1, 'EGP', 'ج.م', 'Egyptian Pound', 0),
                            (100, -1, 'EEK', NULL, 'Estonian Kroon', 0),
                            (101, -1, 'ETH', NULL, 'Ethereum', 0),
                            (102, -1, 'ETB', 'Br', 'Ethiopian Birr', 0),
                            (103, -1, 'FKP', '£', 'Falkland Islands (Malvinas) Pound', 0),
                            (104, -1, 'XPF', '₣', 'French Pacific Franc', 0),
                            (105, -1, 'GMD', 'D', 'Gambian Dalasi', 0),
                            (106, -1, 'GEL', '₾', 'Georgian Lari', 0),
                            (107, -1, 'GHS', '₵', 'Ghana Cedi', 0),
                            (108, -1, 'GIP', '£', 'Gibraltar Pound', 0),
                            (109, -1, 'GTQ', 'Q', 'Guatemalan Quetzal', 0),
                            (119, -1, 'GNF', 'Fr', 'Guinean Franc', 0),
                            (120, -1, 'GYD', '$', 'Guyana Dollar', 0),
                            (121, -1, 'HTG', 'G', 'Haitian Gourde', 0),
                            (122, -1, 'HNL', 'L', 'Honduran Lempira', 0),
                            (123, -1, 'HUF', 'Ft', 'Hungarian Forint', 0),
                            (124, -1, 'ISK', 'kr', 'Icelandic Krona', 0),
                            (125, -1, 'IRR', '﷼', 'Iranian Rial', 0),
                            (126, -1, 'JMD', '$', 'Jamaican Dollar', 0),
                            (127, -1, 'JOD', 'د.ا', 'Jordanian Dinar', 0),
                            (128, -1, 'KZT', '₸', 'Kazakhstani Tenge', 0),
                            (129, -1, 'KES', 'Sh', 'Kenyan Shilling', 0),
                            (130, -1, 'KPW', '₩', 'Korea (North) Won', 0),
                            (131, -1, 'KWD', 'د.ك', 'Kuwaiti Dinar', 0),
                            (132, -1, 'AOA', 'Kz', 'Kwanza', 0),
                            (133, -1, 'KGS', 'с', 'Kyrgyzstani Som', 0),
                            (134, -1, 'LAK', '₭', 'Lao Kip', 0),
                            (135, -1, 'LVL', NULL, 'Latvian Lats', 0),
                            (136, -1, 'LBP', 'ل.ل', 'Lebanese Pound', 0),
                            (137, -1, 'LSL', 'L', 'Lesotho Loti', 0),
                            (138, -1, 'LRD', '$', 'Liberian Dollar', 0),
                            (139, -1, 'LYD', 'ل.د', 'Libyan Dinar', 0),
                            (140, -1, 'LTC', NULL, 'Litecoin', 0),
                            (165, -1, 'MKD', 'ден', 'Macedonian Denar', 0),
                            (166, -1, 'MGA', 'Ar', 'Malagasy Ariary', 0),
                            (167, -1, 'MWK', 'MK', 'Malawian Kwacha', 0),
                            (168, -1, 'MVR', '.ރ', 'Maldivian Rufiyaa', 0),
                            (169, -1, 'MRO', NULL, 'Mauritanian Ouguiya', 0),
                            (170, -1, 'MXN', '$', 'Mexican Peso', 0),
                            (171, -1, 'MDL', 'L', 'Moldovan Leu', 0),
                            (172, -1, 'MNT', '₮', 'Mongolia Tughrik', 0),
                            (173, -1, 'MAD', 'د.م.', 'Moroccan Dirham', 0),
                            (174, -1, 'MZN', 'MT', 'Mozambican Metical', 0),
                            (175, -1, 'ERN', 'Nfk', 'Nakfa', 0),
                            (176, -1, 'NAD', '$', 'Namibian Dollar', 0),
                            (177, -1, 'NPR', 'रू', 'Nepalese Rupee', 0),
                            (178, -1, 'ANG', 'ƒ', 'Netherlands Antilles Guilder', 0),
                            (179, -1, 'ILS', '₪', 'New Israeli Sheqel', 0),
                            (182, -1, 'NIO', 'C$', 'Nicaraguan Córdoba', 0),
                            (187, -1, 'OMR', 'ر.ع.', 'Omani Rial', 0),
                            (188, -1, 'MRU', 'UM', 'Ouguiya', 0),
                            (189, -1, 'TOP', 'T$', 'Pa’anga', 0),
                            (197, -1, 'PAB', 'B/.', 'Panamanian Balboa', 0),
                            (198, -1, 'PGK', 'K', 'Papua New Guinean Kina', 0),
                            (199, -1, 'PYG', '₲', 'Paraguayan Guaraní', 0),
                            (200, -1, 'PEN', 'S/.', 'Peruvian Nuevo Sol', 0),
                            (201, -1, 'QAR', 'ر.ق', 'Qatari Rial', 0),
                            (202, -1, 'RON', 'lei', 'Romanian Leu', 0),
                            (208, -1, 'RWF', 'Fr', 'Rwandan Franc', 0),
                            (209, -1, 'SHP', '£', 'Saint Helena Pound', 0),
                            (210, -1, 'SVC', NULL, 'Salvadoran Colon', 0),
                            (211, -1, 'STD', NULL, 'Sao Tomean Dobra', 0),
                            (215, -1, 'RSD', 'дин.', 'Serbian Dinar', 0),
                            (216, -1, 'SLL', 'Le', 'Sierra Leonean Leone', 0),
                            (217, -1, 'SOS', 'Sh', 'Somali Shilling', 0),
                            (218, -1, 'TJS', 'ЅМ', 'Somoni', 0),
                            (224, -1, 'KRW', '₩', 'South Korean Won', 0),
                            (225, -1, 'SSP', '£', 'South Sudanese Pound', 0),
                            (226, -1, 'LKR', 'ரூ', 'Sri Lankan Rupee', 0),
                            (227, -1, 'SDG', 'ج.س.', 'Sudanese Pound', 0),
                            (230, -1, 'SZL', 'L', 'Swazi Lilangeni', 0),
                            (231, -1, 'SYP', 'ل.س', 'Syrian Pound', 0),
                            (232, -1, 'TWD', '$', 'Taiwan Dollar', 0),
                            (233, -1, 'WST', 'T', 'Tala', 0),
                            (234, -1, 'TZS', 'Sh', 'Tanzanian Shilling', 0),
                            (239, -1, 'THB', '฿', 'Thai Baht', 0),
                            (240, -1, 'TTD', '$', 'Trinidad and Tobago Dollar', 0),
                            (241, -1, 'TND', 'د.ت', 'Tunisian Dinar', 0),
                            (242, -1, 'TMT', 'm', 'Turkmenistan Manat', 0),
                            (243, -1, 'UGX', 'Sh', 'Ugandan Shilling', 0),
                            (244, -1, 'UAH', '₴', 'Ukrainian Hryvnia', 0),
                            (245, -1, 'CLF', NULL, 'Unidad de Fomento', 0),
                            (246, -1, 'UYU', '$', 'Uruguayan Peso', 0),
                            (247, -1, 'UZS', 'so m', 'Uzbekistani Som', 0),
                            (248, -1, 'VUV', 'Vt', 'Vanuatu Vatu', 0),
                            (249, -1, 'VEF', NULL, 'Venezuelan Bolívar', 0),
                            (250, -1, 'XOF', 'Fr', 'West African CFA Franc', 0),
                            (251, -1, 'YER', '﷼', 'Yemeni Rial', 0),
                            (252, -1, 'ZMW', 'ZK', 'Zambian Kwacha', 0)";
                // Runs the whole currency list as one INSERT on the same transaction. If it fails
                // partway, how much of the list remains depends on the server and the transaction,
                // not on this method. When the count is negative, the method returns false and
                // skips the symbol update.
                count = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                if (count < 0)
                {
                    return false;
                }

                // Overwrites the symbol of row 247 (UZS), which the INSERT stored as 'so m', with
                // the text "so'm". The apostrophe cannot sit inside a plain single-quoted literal,
                // so the value is built through gFun.SngQuote and concatenated, instead of being
                // typed into the statement. This statement has to come after the INSERT: run
                // earlier, it would match no row for 247, and the INSERT would then store 'so m'
                // again.
                strSql = "update common_currency set currency_symbol=" + gFun.SngQuote("so'm")+ " where row_id=247";                
                count = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                if (count < 0)
                {
                    return false;
                }

                // Reached only after all three statements have returned non-negative counts.
                success = true;
            }
            catch (Exception e)
            {
                // Any exception from the three calls lands here, including a server error on the
                // ALTER, the INSERT or the UPDATE. The message is shown in a WPF message box on
                // the calling context, and success stays false. Nothing is rethrown, so the caller
                // must check the returned value to decide whether to roll back.
                MessageBox.Show(e.Message);
            }

            // Returns false when the catch block ran and true only when the try block finished.
            return success;
        }
    }
}
