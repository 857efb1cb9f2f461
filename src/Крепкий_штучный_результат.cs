/*
 * Compares excise marks scanned into the SQLite table inventory_strong against register 1 and
 * register 2 stock balances, and shows one status row per mark or unit in a virtual ListView. When
 * the form is shown, it wires the shared FunctionList handlers and runs analiz. analiz matches
 * register 1 marks exactly, then by alcohol code, then register 2 units by alcohol code. Each
 * matched scan is removed from positions_scan_mark, so a scan satisfies at most one row, and
 * leftover scans become extra rows. button4 stores the unscanned marks in inventory_strong_mark
 * for a later write-off step.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace Egais_Master;

public class Крепкий_штучный_результат : Form
{
	/// <summary>
	/// analiz assigns every status except Неизвестно, which is only the positia default;
	/// Обновление_Списка counts it and shows it only when nonzero.
	/// </summary>
	public enum Статус_позиции
	{
		В_наличии,
		В_наличии_по_алкокоду_1рег,
		В_наличии_по_алкокоду_2рег,
		Не_отсканирована,
		Нет_на_остатках,
		Неизвестно
	}

	private class positia_scan_mark
	{
		public string Значение_марки = "";

		public string Тип = "";

		public string Алкокод = "";

		public positia_scan_mark(string значение_марки, string тип)
		{
			Значение_марки = значение_марки;
			Тип = тип;
			// Only 68-character marks get a derived alcohol code; any other length keeps Алкокод
			// empty.
			if (значение_марки.Length == 68)
			{
				Алкокод = GetAlcoCodeFromPDF417(значение_марки);
			}
		}
	}

	private class positia
	{
		public string Имя = "";

		public string Алкокод = "";

		public string Справка2 = "";

		public string Марка = "";

		public Статус_позиции Статус = Статус_позиции.Неизвестно;

		public positia(string имя, string алкокод, string справка2, string марка, Статус_позиции статус)
		{
			Имя = имя;
			Алкокод = алкокод;
			Справка2 = справка2;
			Марка = марка;
			Статус = статус;
		}
	}

	/// <summary>
	/// Scanned marks that are still unmatched; analiz removes each one as it is matched, so
	/// whatever remains afterwards has no balance row.
	/// </summary>
	private List<positia_scan_mark> positions_scan_mark;

	/// <summary>
	/// Result rows; every change must be followed by Обновление_Списка so that
	/// FunctionList.link_positions and VirtualListSize match it.
	/// </summary>
	private List<positia> positions;

	private IContainer components;

	public Panel panel1;

	private Button button4;

	private Button button1;

	private Label label3;

	private Label label1;

	private Label label2;

	private ListView listView1;

	private ColumnHeader columnHeader4;

	private ColumnHeader columnHeader8;

	private ColumnHeader columnHeader3;

	private ColumnHeader columnHeader7;

	private ColumnHeader columnHeader10;

	private ColumnHeader columnHeader9;

	private Label label4;

	private Label label8;

	public Panel panel2;

	private Button button5;

	private Button button3;

	private Label label5;

	private Label label6;

	private Label label7;

	private System.Windows.Forms.Timer timerUTM;

	public Крепкий_штучный_результат()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Reads 12 characters from index 7 as a base-36 number (digits 0-9 then A-Z, most significant
	/// first) and returns it as decimal text of at least 19 digits; the input must be at least 19
	/// characters long or Substring throws. For example, a slice ending in "10" with leading zeros
	/// gives 36, which becomes "0000000000000000036". Twelve base-36 digits stay below 36^12, about
	/// 4.7e18, so the sum fits in ulong.
	/// </summary>
	public static string GetAlcoCodeFromPDF417(string pdf417)
	{
		string text = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		string text2 = pdf417.Substring(7, 12).ToUpper();
		ulong num = 1uL;
		ulong num2 = 0uL;
		// The loop walks from the last character to the first, and the weight num grows by a
		// factor of 36 at each step, starting at 1.
		for (int num3 = text2.Length; num3 > 0; num3--)
		{
			int num4 = text.IndexOf(text2[num3 - 1]);
			num2 += (ulong)((long)num4 * (long)num);
			num *= 36;
		}
		text2 = num2.ToString();
		if (text2.Length < 19)
		{
			text2 = text2.PadLeft(19, '0');
		}
		return text2;
	}

	public void analiz()
	{
		positions = new List<positia>();
		// Database access is serialised through Data.БДЛокер together with any other code that
		// locks it.
		lock (Data.БДЛокер)
		{
			using (SQLiteConnection sQLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
			{
				sQLiteConnection.Open();
				// Without the inventory_strong table the method returns before loading balances
				// and before Обновление_Списка, so the list view is not refreshed on that path.
				if (new SQLiteCommand
				{
					Connection = sQLiteConnection,
					CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='inventory_strong'"
				}.ExecuteScalar() != null)
				{
					positions_scan_mark = new List<positia_scan_mark>();
					SQLiteDataReader sQLiteDataReader = new SQLiteCommand
					{
						Connection = sQLiteConnection,
						CommandText = "SELECT * FROM inventory_strong"
					}.ExecuteReader();
					while (sQLiteDataReader.Read())
					{
						// Columns are read by ordinal, so ordinal 1 must hold the mark text and
						// ordinal 2 the type.
						string значение_марки = sQLiteDataReader.GetString(1);
						string type = sQLiteDataReader.GetString(2);
						positia_scan_mark item = new positia_scan_mark(значение_марки, type);
						positions_scan_mark.Add(item);
					}
					sQLiteDataReader.Close();
				}
				else
				{
					MessageBox.Show("Отсутсвуют отсканированные марки!");
					return;
				}
			}
		}
		Остатки1го остатки1го = new Остатки1го();
		остатки1го.Загрузить_из_БД("ReplyRests");
		Остатки2го остатки2го = new Остатки2го();
		остатки2го.Загрузить_из_БД("ReplyRestsShop");
		// All matching, including register 2, happens only when register 1 has rows; otherwise
		// only the message is shown and an empty list is published.
		if (остатки1го.позиции_1го_рег.Count() > 0)
		{
			// The loop below reads Марки of each register 1 position, so these preparation calls
			// run before it.
			остатки1го.Произвести_определение_заблокированных(Подгрузить_комментарий_блокировки: false);
			остатки1го.Произвести_определение_расхождения1го3го();
			остатки1го.Произвести_определение_объемно_сортовых_и_штучных();
			остатки1го.Удалить_не_маркированные();
			остатки1го.Произвести_определение_марок();
			for (int i = 0; i < остатки1го.позиции_1го_рег.Count; i++)
			{
				for (int j = 0; j < остатки1го.позиции_1го_рег[i].Марки.Count; j++)
				{
					// An exact mark match gives В_наличии, and the scan is removed so that no
					// later row can claim it.
					int num = positions_scan_mark.FindIndex((positia_scan_mark x) => x.Значение_марки == остатки1го.позиции_1го_рег[i].Марки[j].Значение_марки);
					if (num >= 0)
					{
						positia item = new positia(остатки1го.позиции_1го_рег[i].Имя, остатки1го.позиции_1го_рег[i].Алкокод, остатки1го.позиции_1го_рег[i].Справка2, остатки1го.позиции_1го_рег[i].Марки[j].Значение_марки, Статус_позиции.В_наличии);
						positions.Add(item);
						positions_scan_mark.RemoveAt(num);
						continue;
					}
					// When a 68-character balance mark has no exact scan, any remaining scan with
					// the same alcohol code is taken instead. For example, two balance marks of
					// one alcohol code and one such scan give one row matched by alcohol code and
					// one Не_отсканирована row.
					if (остатки1го.позиции_1го_рег[i].Марки[j].Значение_марки.Length == 68)
					{
						int num2 = positions_scan_mark.FindIndex((positia_scan_mark x) => x.Алкокод == остатки1го.позиции_1го_рег[i].Алкокод);
						if (num2 >= 0)
						{
							positia item2 = new positia(остатки1го.позиции_1го_рег[i].Имя, остатки1го.позиции_1го_рег[i].Алкокод, остатки1го.позиции_1го_рег[i].Справка2, остатки1го.позиции_1го_рег[i].Марки[j].Значение_марки, Статус_позиции.В_наличии_по_алкокоду_1рег);
							positions.Add(item2);
							positions_scan_mark.RemoveAt(num2);
							continue;
						}
						positia item3 = new positia(остатки1го.позиции_1го_рег[i].Имя, остатки1го.позиции_1го_рег[i].Алкокод, остатки1го.позиции_1го_рег[i].Справка2, остатки1го.позиции_1го_рег[i].Марки[j].Значение_марки, Статус_позиции.Не_отсканирована);
						positions.Add(item3);
					}
					else
					{
						// Balance marks of any other length have no alcohol-code fallback and are
						// reported as unscanned.
						positia item4 = new positia(остатки1го.позиции_1го_рег[i].Имя, остатки1го.позиции_1го_рег[i].Алкокод, остатки1го.позиции_1го_рег[i].Справка2, остатки1го.позиции_1го_рег[i].Марки[j].Значение_марки, Статус_позиции.Не_отсканирована);
						positions.Add(item4);
					}
				}
			}
			if (остатки2го.позиции_2го_рег.Count() > 0)
			{
				остатки2го.Произвести_определение_заблокированных(Подгрузить_комментарий_блокировки: false);
				остатки2го.Удалить_не_маркированные();
				остатки2го.Удалить_отрицательные_позиции();
				for (int k = 0; k < остатки2го.позиции_2го_рег.Count; k++)
				{
					// One row is made per unit of Количество, and each unit consumes one remaining
					// scan with the same alcohol code. With Количество 3 and two matching scans
					// this gives two rows matched by alcohol code and one unscanned row with an
					// empty mark. Register 2 only sees scans that register 1 left over.
					for (int i = 0; i < остатки2го.позиции_2го_рег[k].Количество; i++)
					{
						int num = positions_scan_mark.FindIndex((positia_scan_mark x) => x.Алкокод == остатки2го.позиции_2го_рег[k].Алкокод);
						if (num >= 0)
						{
							positia item5 = new positia(остатки2го.позиции_2го_рег[k].Имя, остатки2го.позиции_2го_рег[k].Алкокод, "", positions_scan_mark[num].Значение_марки, Статус_позиции.В_наличии_по_алкокоду_2рег);
							positions.Add(item5);
							positions_scan_mark.RemoveAt(num);
							continue;
						}
						positia item6 = new positia(остатки2го.позиции_2го_рег[k].Имя, остатки2го.позиции_2го_рег[k].Алкокод, "", "", Статус_позиции.Не_отсканирована);
						positions.Add(item6);
					}
				}
			}
			// Every scan that is still unmatched becomes a Нет_на_остатках row with a placeholder
			// name.
			for (int num3 = 0; num3 < positions_scan_mark.Count; num3++)
			{
				positia item7 = new positia("Не известно", positions_scan_mark[num3].Алкокод, "-", positions_scan_mark[num3].Значение_марки, Статус_позиции.Нет_на_остатках);
				positions.Add(item7);
			}
		}
		else
		{
			MessageBox.Show("Отсутсвуют остатки 1го регистра");
		}
		// FunctionList works on a list of object, so the rows are republished in that form for its
		// handlers.
		FunctionList.link_positions = positions.Select(delegate(positia x)
		{
			object result = x;
			return result;
		}).ToList();
		Обновление_Списка();
	}

	private void Крепкий_штучный_результат_Shown(object sender, EventArgs e)
	{
		// An empty list is published before the handlers are attached, so they have valid data
		// before analiz fills it.
		positions = new List<positia>();
		FunctionList.link_positions = positions.Select(delegate(positia x)
		{
			object result = x;
			return result;
		}).ToList();
		listView1.RetrieveVirtualItem += FunctionList.listView_RetrieveVirtualItem;
		listView1.CacheVirtualItems += FunctionList.listView_CacheVirtualItems;
		listView1.SizeChanged += FunctionList.ListView_SizeChanged;
		listView1.MouseClick += FunctionList.listView_MouseClick;
		base.FormClosed += FunctionList.Form_FormClosed;
		FunctionList.ListView_SizeChanged(listView1, null);
		listView1.ContextMenuStrip = FunctionList.contextMenuStrip;
		FunctionList.initializationContextMenuEditor(Name, Удаление_Записи, Удаление_всех_записей);
		analiz();
	}

	public void Удаление_всех_записей()
	{
		positions.Clear();
		Обновление_Списка();
	}

	public void Удаление_Записи(int index)
	{
		// index comes from the shared context-menu handler; the guard stops a deletion when the
		// list view shows nothing.
		if (listView1.Items.Count > 0)
		{
			positions.RemoveAt(index);
			Обновление_Списка();
		}
	}

	public void Обновление_Списка()
	{
		FunctionList.link_positions = positions.Select(delegate(positia x)
		{
			object result = x;
			return result;
		}).ToList();
		// Clearing the FunctionList item cache keeps the virtual list from showing rows from
		// before this change.
		FunctionList.cache = null;
		FunctionList.cIdx = 0;
		listView1.VirtualListSize = positions.Count;
		listView1.Refresh();
		if (positions.Count == 0)
		{
			label3.Text = "Количество: -";
			label1.Text = "Действия: подгрузите позиции";
		}
		else
		{
			int num = positions.Count((positia x) => x.Статус == Статус_позиции.В_наличии);
			int num2 = positions.Count((positia x) => x.Статус == Статус_позиции.В_наличии_по_алкокоду_1рег);
			int num3 = positions.Count((positia x) => x.Статус == Статус_позиции.В_наличии_по_алкокоду_2рег);
			int num4 = positions.Count((positia x) => x.Статус == Статус_позиции.Не_отсканирована);
			int num5 = positions.Count((positia x) => x.Статус == Статус_позиции.Нет_на_остатках);
			int num6 = positions.Count((positia x) => x.Статус == Статус_позиции.Неизвестно);
			// In-stock is the sum of the three found statuses; for example, counts of 5, 2 and 1
			// give "Кол-во в наличии:8".
			string text = "Кол-во в наличии:" + (num + num2 + num3) + " (в наличии: " + num + " по алкокоду рег1: " + num2 + " по алкокоду рег2: " + num3 + "\r\nК списанию (не отсканирована): " + num4 + "\r\nК постановке (нет на остатках): " + num5 + ")";
			if (num6 > 0)
			{
				text = text + "\r\nНеизвестных позиций: " + num6;
			}
			label3.Text = text;
			label1.Text = "Действия: Сформируйте акты списания";
		}
		// The context menu is re-initialised with this form's delete callbacks after each refresh.
		FunctionList.initializationContextMenuEditor(Name, Удаление_Записи, Удаление_всех_записей);
	}

	/// <summary>
	/// Recreates inventory_strong_mark if it is missing, empties it and inserts the Марка of each
	/// Не_отсканирована row, all under the shared database lock.
	/// </summary>
	private void button4_Click(object sender, EventArgs e)
	{
		lock (Data.БДЛокер)
		{
			using SQLiteConnection sQLiteConnection = new SQLiteConnection(Data.ПодключениеКБД);
			sQLiteConnection.Open();
			SQLiteCommand sQLiteCommand = new SQLiteCommand();
			sQLiteCommand.Connection = sQLiteConnection;
			sQLiteCommand.CommandText = "CREATE TABLE IF NOT EXISTS inventory_strong_mark (id INTEGER PRIMARY KEY AUTOINCREMENT, Марка TEXT)";
			sQLiteCommand.ExecuteNonQuery();
			sQLiteCommand.CommandText = "DELETE FROM inventory_strong_mark";
			sQLiteCommand.ExecuteNonQuery();
			for (int i = 0; i < positions.Count; i++)
			{
				if (positions[i].Статус == Статус_позиции.Не_отсканирована)
				{
					sQLiteCommand.CommandText = "INSERT INTO inventory_strong_mark (Марка) VALUES (@Марка)";
					sQLiteCommand.Parameters.AddWithValue("@Марка", positions[i].Марка);
					sQLiteCommand.ExecuteNonQuery();
				}
			}
		}
		MessageBox.Show("Создание таблицы для списания завершено! Перейдите в списание 1го регистра - выполните отбор по Инвентаризации (крепкий штучный)");
	}

	/// <summary>
	/// Disposes the designer container and then the form itself.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// panel2 sits at the same position as panel1 and starts hidden; the only events wired here are
	/// button4's Click and the form's Shown.
	/// </summary>
	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Крепкий_штучный_результат));
		panel1 = new System.Windows.Forms.Panel();
		button4 = new System.Windows.Forms.Button();
		button1 = new System.Windows.Forms.Button();
		label3 = new System.Windows.Forms.Label();
		label1 = new System.Windows.Forms.Label();
		label2 = new System.Windows.Forms.Label();
		listView1 = new System.Windows.Forms.ListView();
		columnHeader4 = new System.Windows.Forms.ColumnHeader();
		columnHeader8 = new System.Windows.Forms.ColumnHeader();
		columnHeader3 = new System.Windows.Forms.ColumnHeader();
		columnHeader7 = new System.Windows.Forms.ColumnHeader();
		columnHeader10 = new System.Windows.Forms.ColumnHeader();
		columnHeader9 = new System.Windows.Forms.ColumnHeader();
		label4 = new System.Windows.Forms.Label();
		label8 = new System.Windows.Forms.Label();
		panel2 = new System.Windows.Forms.Panel();
		button5 = new System.Windows.Forms.Button();
		button3 = new System.Windows.Forms.Button();
		label5 = new System.Windows.Forms.Label();
		label6 = new System.Windows.Forms.Label();
		label7 = new System.Windows.Forms.Label();
		timerUTM = new System.Windows.Forms.Timer(components);
		panel1.SuspendLayout();
		panel2.SuspendLayout();
		SuspendLayout();
		panel1.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
		panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		panel1.Controls.Add(button4);
		panel1.Controls.Add(button1);
		panel1.Controls.Add(label3);
		panel1.Controls.Add(label1);
		panel1.Controls.Add(label2);
		panel1.Location = new System.Drawing.Point(12, 10);
		panel1.Name = "panel1";
		panel1.Size = new System.Drawing.Size(776, 201);
		panel1.TabIndex = 299;
		button4.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		button4.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
		button4.Location = new System.Drawing.Point(12, 57);
		button4.Name = "button4";
		button4.Size = new System.Drawing.Size(396, 35);
		button4.TabIndex = 287;
		button4.Text = "Сформировать акт списания 1 регистра";
		button4.UseVisualStyleBackColor = true;
		button4.Click += new System.EventHandler(button4_Click);
		button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
		button1.Location = new System.Drawing.Point(12, 106);
		button1.Name = "button1";
		button1.Size = new System.Drawing.Size(396, 35);
		button1.TabIndex = 281;
		button1.Text = "Сформировать акт списания 2 регистра";
		button1.UseVisualStyleBackColor = true;
		label3.AutoSize = true;
		label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
		label3.Location = new System.Drawing.Point(439, 61);
		label3.Name = "label3";
		label3.Size = new System.Drawing.Size(148, 25);
		label3.TabIndex = 284;
		label3.Text = "Количество: -";
		label1.AutoSize = true;
		label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
		label1.ForeColor = System.Drawing.Color.Red;
		label1.Location = new System.Drawing.Point(7, 157);
		label1.Name = "label1";
		label1.Size = new System.Drawing.Size(320, 25);
		label1.TabIndex = 283;
		label1.Text = "Действия: подгрузите позиции";
		label2.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
		label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
		label2.Location = new System.Drawing.Point(7, 10);
		label2.Name = "label2";
		label2.Size = new System.Drawing.Size(764, 44);
		label2.TabIndex = 59;
		label2.Text = "Сверяет марки по остаткам с отсканированными позициями";
		listView1.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
		listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[6] { columnHeader4, columnHeader8, columnHeader3, columnHeader7, columnHeader10, columnHeader9 });
		listView1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
		listView1.FullRowSelect = true;
		listView1.GridLines = true;
		listView1.HideSelection = false;
		listView1.Location = new System.Drawing.Point(12, 217);
		listView1.MultiSelect = false;
		listView1.Name = "listView1";
		listView1.Size = new System.Drawing.Size(776, 223);
		listView1.TabIndex = 300;
		listView1.UseCompatibleStateImageBehavior = false;
		listView1.View = System.Windows.Forms.View.Details;
		listView1.VirtualMode = true;
		columnHeader4.Tag = "2";
		columnHeader4.Text = "#";
		columnHeader4.Width = 15;
		columnHeader8.Tag = "20";
		columnHeader8.Text = "Наименование";
		columnHeader8.Width = 220;
		columnHeader3.Tag = "8";
		columnHeader3.Text = "Алкокод";
		columnHeader3.Width = 40;
		columnHeader7.Tag = "4";
		columnHeader7.Text = "Справка 2";
		columnHeader7.Width = 20;
		columnHeader10.Tag = "10";
		columnHeader10.Text = "Марка";
		columnHeader9.Tag = "10";
		columnHeader9.Text = "Статус";
		label4.AutoSize = true;
		label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
		label4.Location = new System.Drawing.Point(414, 157);
		label4.Name = "label4";
		label4.Size = new System.Drawing.Size(209, 25);
		label4.TabIndex = 291;
		label4.Text = "Требуемое время: -";
		label8.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
		label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
		label8.Location = new System.Drawing.Point(7, 10);
		label8.Name = "label8";
		label8.Size = new System.Drawing.Size(764, 58);
		label8.TabIndex = 59;
		label8.Text = "Запрашивает марки и остатки по маркам у ЕГАИС. Работает быстрее при определении типа справки 2.";
		panel2.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
		panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		panel2.Controls.Add(label4);
		panel2.Controls.Add(button5);
		panel2.Controls.Add(button3);
		panel2.Controls.Add(label5);
		panel2.Controls.Add(label6);
		panel2.Controls.Add(label7);
		panel2.Controls.Add(label8);
		panel2.Location = new System.Drawing.Point(12, 10);
		panel2.Name = "panel2";
		panel2.Size = new System.Drawing.Size(776, 201);
		panel2.TabIndex = 301;
		panel2.Visible = false;
		button5.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		button5.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
		button5.Location = new System.Drawing.Point(12, 116);
		button5.Name = "button5";
		button5.Size = new System.Drawing.Size(372, 35);
		button5.TabIndex = 290;
		button5.Text = "Сбросить документ";
		button5.UseVisualStyleBackColor = true;
		button3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		button3.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
		button3.Location = new System.Drawing.Point(12, 71);
		button3.Name = "button3";
		button3.Size = new System.Drawing.Size(372, 35);
		button3.TabIndex = 289;
		button3.Text = "Остановить запросы";
		button3.UseVisualStyleBackColor = true;
		label5.AutoSize = true;
		label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
		label5.Location = new System.Drawing.Point(414, 116);
		label5.Name = "label5";
		label5.Size = new System.Drawing.Size(145, 25);
		label5.TabIndex = 288;
		label5.Text = "Запрошено: -";
		label6.AutoSize = true;
		label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
		label6.Location = new System.Drawing.Point(414, 75);
		label6.Name = "label6";
		label6.Size = new System.Drawing.Size(148, 25);
		label6.TabIndex = 284;
		label6.Text = "Количество: -";
		label7.AutoSize = true;
		label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
		label7.ForeColor = System.Drawing.Color.Red;
		label7.Location = new System.Drawing.Point(7, 157);
		label7.Name = "label7";
		label7.Size = new System.Drawing.Size(373, 25);
		label7.TabIndex = 283;
		label7.Text = "Действия: ожидайте прихода марок";
		timerUTM.Interval = 5000;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		BackColor = System.Drawing.Color.White;
		base.ClientSize = new System.Drawing.Size(800, 450);
		base.Controls.Add(panel1);
		base.Controls.Add(listView1);
		base.Controls.Add(panel2);
		base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
		base.Name = "Крепкий_штучный_результат";
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		Text = "Egais-Master — Инвентаризация крепкого штучного ШАГ №2";
		base.WindowState = System.Windows.Forms.FormWindowState.Maximized;
		base.Shown += new System.EventHandler(Крепкий_штучный_результат_Shown);
		panel1.ResumeLayout(false);
		panel1.PerformLayout();
		panel2.ResumeLayout(false);
		panel2.PerformLayout();
		ResumeLayout(false);
	}
}
